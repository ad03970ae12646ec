/*
 * Fetches a URL with WWW and keeps the response as text. On failure, the WWW error is stored
 * instead and text stays null, and the WWW is disposed once the result is recorded.
 */
using System.Collections;
using UnityEngine;

public class WaitForDownloadFile : IWaitForLoad
{
    private string m_text;
    private string m_resourceUrl;
    private WWW m_www;

    public WaitForDownloadFile(string url)
    {
        m_resourceUrl = url;
        m_state = STATE.UNLOADED;
    }

    public override IEnumerator StartLoad()
    {
        m_www = new WWW(m_resourceUrl);
        // The state turns LOADING before the first yield, which ScheduleWaitForRequest asserts.
        m_state = STATE.LOADING;
        yield return m_www;

        if (string.IsNullOrEmpty(m_www.error))
        {
            m_text = m_www.text;
            m_state = STATE.LOADED;
        }
        else
        {
            m_state = STATE.ERROR;
            m_error = m_www.error;
        }

        m_www.Dispose();
        m_www = null;
    }

    private string resourceDownUrl
    {
        get { return m_resourceUrl; }
    }

    /// <summary>
    /// Reads the live WWW progress while loading; a failed request reports 0.
    /// </summary>
    public override float progress
    {
        get
        {
            switch (m_state)
            {
                case STATE.LOADING:
                    return m_www.progress;
                case STATE.LOADED:
                    return 1f;
                default:
                    return 0f;
            }
        }
    }

    public override string loading_desc
    {
        get
        {
            return base.loading_desc;
        }
    }

    public string text
    {
        get { return m_text; }
    }
}
