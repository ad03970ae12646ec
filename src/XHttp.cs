/*
 * Runs GET and POST requests as coroutines on this component using Unity's WWW, builds full URLs
 * from the server config for relative paths, and calls back once the request completes. The two
 * callbacks report results differently: on failure POST passes the raw error and null data, while
 * GET passes "ok" or the error together with the response text in either case.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// HTTP 请求：相对路径接在服务器地址（server 配置的 server_url）之后
public class XHttp : MonoBehaviour
{
    // cb(url, body, net_error, data)：net_error 为空表示成功
    public void Post(string url, string body, System.Action<string, string, string, string> cb, Dictionary<string, string> headers)
    {
        StartCoroutine(__Post(url, body, cb, headers));
    }

    // cb(url, error, text)：成功时 error 为 "ok"
    public void Get(string url, System.Action<string, string, string> cb)
    {
        StartCoroutine(__Get(url, cb));
    }

    IEnumerator __Post(string url, string body, System.Action<string, string, string, string> cb, Dictionary<string, string> headers)
    {
        // The body is sent as UTF-8 bytes, and giving WWW post data makes it issue a POST.
        WWW www = new WWW(FullUrl(url), Encoding.UTF8.GetBytes(body), headers);
        yield return www;
        // Success here means a null error, whereas GET also accepts an empty one. An empty error
        // string therefore yields null data for POST.
        cb(url, body, www.error, www.error == null ? www.text : null);
    }

    IEnumerator __Get(string url, System.Action<string, string, string> cb)
    {
        WWW www = new WWW(FullUrl(url));
        yield return www;
        cb(url, string.IsNullOrEmpty(www.error) ? "ok" : www.error, www.text);
    }

    static string FullUrl(string url)
    {
        if (url.StartsWith("http://") || url.StartsWith("https://"))
        {
            return url;
        }
        // Example: server_url "srv/" and url "/a/b" give "srv/a/b"; trimming both sides leaves
        // exactly one slash between them.
        return ConfigManager.GetConfig("server").GetString("server_url").TrimEnd('/') + "/" + url.TrimStart('/');
    }
}
