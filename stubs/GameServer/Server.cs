// Stand-in of the game server and the download server (not the real server): one HttpListener. GETs under "down/" go
// to the download half; POSTs are game requests in the game's envelope (Base64 of DES-CBC-PKCS7 of the UTF-8 JSON
// request, key = IV = the client's 8-character key, header dataVer 1), routed by path with or without the leading
// "/", answered with {"errorCode": ..., "body": {...}} in the same envelope.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    // what a path handler gets: the decrypted request, the account its session names (null for paths without a
    // session) and the store; it returns the answer body, or calls Fail to answer an error code
    public class Call
    {
        public string Path;
        public JsonObject Req;
        public Account Account;
        public Store Store;
        public string ErrorCode = "ok";

        public JsonObject Fail(string errorCode)
        {
            ErrorCode = errorCode;
            return new JsonObject();
        }

        public string GetString(string key)
        {
            JsonNode n = Req[key];
            return n == null ? "" : n.ToString();
        }
    }

    public delegate JsonObject PathHandler(Call call);

    public class Server
    {
        public const string DefaultUrl = "http://127.0.0.1:8650/";
        public const string NodeId = "1";
        const string DesKey = "XXXXXXXX"; // the key the client names (RequestManager.cs)

        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly Dictionary<string, (PathHandler handler, bool needsSession)> m_paths = new Dictionary<string, (PathHandler, bool)>();
        HttpListener m_listener;
        Task m_loop;

        public string Url { get; private set; }
        public Store Store { get; private set; }
        public Download Download { get; private set; }

        public Server()
        {
            UserPaths.Register(this);
            SyncPaths.Register(this);
            FriendPaths.Register(this);
            MailPaths.Register(this);
            ChatPaths.Register(this);
            ShopPaths.Register(this);
            PayPaths.Register(this);
            SignInPaths.Register(this);
            TaskPaths.Register(this);
            ActivityPaths.Register(this);
            GlobalDataPaths.Register(this);
            ArenaPaths.Register(this);
            MainlinePaths.Register(this);
            ItemPaths.Register(this);
            VipPaths.Register(this);
            HandbookPaths.Register(this);
            LotteryPaths.Register(this);
            CavePaths.Register(this);
            BloodBattlePaths.Register(this);
            HeroPaths.Register(this);
            ExplorePaths.Register(this);
            GuidePaths.Register(this);
            TestPaths.Register(this);
        }

        // url: http://127.0.0.1:<port>/ ; dataFolder: the folder holding seed_actor.json, download/ and config/ (default:
        // beside the program)
        public void Start(string url, string dataFolder = null)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            string folder = dataFolder ?? AppContext.BaseDirectory;
            GameConfig.Folder = Path.Combine(folder, "config");
            Store = new Store(Path.Combine(folder, "seed_actor.json"));
            Download = new Download(Path.Combine(folder, "download"));
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            m_loop = Task.Run(Loop);
        }

        public void Stop()
        {
            if (m_listener == null) return;
            m_listener.Close();
            try { m_loop.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
            m_listener = null;
        }

        // path without the leading "/"
        public void Add(string path, PathHandler handler, bool needsSession = true)
        {
            m_paths[path] = (handler, needsSession);
        }

        public static string Time(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await m_listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; } // closed by Stop
                try { Handle(ctx); }
                catch (Exception e) { Console.WriteLine("[GameServer] " + e); }
                finally { ctx.Response.Close(); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            byte[] answer;
            if (ctx.Request.HttpMethod == "GET" && path.StartsWith("down/"))
            {
                answer = Download.Get(Uri.UnescapeDataString(path.Substring("down/".Length)));
                if (answer == null) Console.WriteLine("[GameServer] GET " + path + " -> 404");
            }
            else if (ctx.Request.HttpMethod == "POST" && ctx.Request.Headers["dataVer"] == "1")
            {
                string cipher;
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) cipher = reader.ReadToEnd();
                answer = Encoding.UTF8.GetBytes(Encrypt(Answer(path, Decrypt(cipher))));
            }
            else
            {
                answer = null;
            }

            if (answer == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            ctx.Response.ContentLength64 = answer.Length;
            ctx.Response.OutputStream.Write(answer, 0, answer.Length);
        }

        // the decrypted request JSON in, the envelope JSON out
        string Answer(string path, string request)
        {
            Call call = new Call { Path = path, Store = Store, Req = JsonNode.Parse(request) as JsonObject ?? new JsonObject() };
            JsonObject body;
            lock (Store)
            {
                if (!m_paths.TryGetValue(path, out var route))
                {
                    Console.WriteLine("[GameServer] unknown path: " + path);
                    body = call.Fail("s_error_unknown_request");
                }
                else if (route.needsSession && (call.Account = Store.BySession(call.GetString("session_id"))) == null)
                {
                    body = call.Fail("s_error_session_expired");
                }
                else
                {
                    body = route.handler(call);
                }
            }
            Console.WriteLine("[GameServer] POST " + path + " -> " + call.ErrorCode);
            JsonObject envelope = new JsonObject { ["errorCode"] = call.ErrorCode, ["body"] = body };
            return envelope.ToJsonString(s_json);
        }

        public static string Encrypt(string plain)
        {
            using (DES des = NewDes())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(plain);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string Decrypt(string cipher)
        {
            using (DES des = NewDes())
            {
                byte[] bytes = Convert.FromBase64String(cipher);
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        static DES NewDes()
        {
            DES des = DES.Create(); // CBC, PKCS7, as the client's DESCryptoServiceProvider defaults
            des.Key = Encoding.ASCII.GetBytes(DesKey);
            des.IV = Encoding.ASCII.GetBytes(DesKey);
            return des;
        }
    }
}
