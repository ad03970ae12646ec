using System.Collections;
using UnityEngine;

public class WaitForDownloadAssetBundle : IWaitForLoad
{
    protected string m_downRoot;
    protected JsonTree m_bi;
    protected string m_resourceUrl;
    protected int m_version;

    public WaitForDownloadAssetBundle(string root, JsonTree bi)
    {
        m_bi = bi;
        m_downRoot = root;
        m_resourceUrl = m_downRoot + "/" + bi.GetString("file");
        m_version = bi.GetInt("version");

        if (__IsVersionCached())
        {
            m_state = STATE.LOADED;
        }
        else
        {
            m_state = STATE.UNLOADED;
        }
    }

    private bool __IsVersionCached()
    {
        if (Caching.IsVersionCached(m_resourceUrl, m_version))
        {
            return true;
        }
        return false;
    }

    public override IEnumerator StartLoad()
    {
        m_state = STATE.LOADING;
        using (WWW www = WWW.LoadFromCacheOrDownload(resourceDownUrl, m_version))
        {
            yield return www;
            // An empty error means success; otherwise the WWW error text is kept for the aggregate
            // to report.
            if (string.IsNullOrEmpty(www.error))
            {
                m_state = STATE.LOADED;
            }
            else
            {
                m_state = STATE.ERROR;
                m_error = www.error;
            }
        }
    }

    private string resourceDownUrl 
    { 
        get { return m_resourceUrl; }
    }

    public override float progress
    {
        get
        {
            float progress = 0f;
            switch (m_state)
            {
                case STATE.UNLOADED:
                    progress = 0f;
                    break;
                case STATE.LOADING:
                    break;
                default:
                    progress = 1f;
                    break;
            }
            return progress;
        }
    }

    public int fileSize 
    { 
        get { return m_bi.GetInt("size"); }
    }
}
