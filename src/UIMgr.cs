using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class UIOpenRecord
{
    public string               uiName; // maybe "" empty;
    public JsonTree             cfg;    // maybe null;

    public List<UIOpenRecord>   m_subUIOpenRecords;

    public UIOpenRecord(string name, JsonTree cfg)
    {
        this.uiName = name;
        this.cfg = cfg;
    }

    public void AddSubUIOpenRecord(string name, JsonTree cfg)
    {
        if (m_subUIOpenRecords == null)
        {
            m_subUIOpenRecords = new List<UIOpenRecord>();
        }
        UIOpenRecord.AddUIOpenRecord(m_subUIOpenRecords, name, cfg);
    }

    public void RemoveUIOpenRecord(string uiName)
    {
        UIOpenRecord.RemoveUIOpenRecord(m_subUIOpenRecords, uiName);
    }

    public UIOpenRecord PopUIOpenRecord()
    {
        if (m_subUIOpenRecords == null || m_subUIOpenRecords.Count == 0)
        {
            return null;
        }

        int lastIndex = m_subUIOpenRecords.Count;
        UIOpenRecord last = m_subUIOpenRecords[lastIndex - 1];
        m_subUIOpenRecords.RemoveAt(lastIndex - 1);

        return last;
    }

    public static void AddUIOpenRecord(List<UIOpenRecord> recordList, string uiName, JsonTree cfg)
    {
        int count = recordList.Count;
        if (count == 0)
        {
            recordList.Add(new UIOpenRecord(uiName, cfg));
        }
        else
        {
            var last = recordList[count - 1];
            if (last.uiName == uiName)
            {
                last.cfg = cfg;
            }
            else
            {
	            recordList.Add(new UIOpenRecord(uiName, cfg));
            }
        }
    }

    public static void RemoveUIOpenRecord(List<UIOpenRecord> recordList, string uiName)
    {
        if (recordList == null || recordList.Count == 0)
        {
            return;
        }

        UIOpenRecord last = recordList[recordList.Count - 1];
        if (last.uiName == uiName)
        {
            recordList.RemoveAt(recordList.Count - 1);
        }
    }
};

public class UIOpenRecordMgr
{
	private List<UIOpenRecord> m_fullScreenUIRecordList = new List<UIOpenRecord>();
	// 单例模式
	// instance
	static UIOpenRecordMgr m_instance = new UIOpenRecordMgr();
    public static UIOpenRecordMgr instance
    {
        get { return m_instance; }
    }

    void Awake()
    {
        m_instance = this;
    }

	public void Init()
	{
		m_fullScreenUIRecordList.Clear();
	}
	
	public void AddUIRecord(GameObject ui, JsonTree cfg)
	{
		var xui = ui.GetComponent<XUI>();
		if (xui == null)
		{
			return;
		}
		
		if (m_fullScreenUIRecordList == null)
		{
			m_fullScreenUIRecordList = new List<UIOpenRecord>();
		}
		if (xui.isFullScreenType)
		{
            UIOpenRecord.AddUIOpenRecord(m_fullScreenUIRecordList, xui.uiName, cfg);

		}
		else
		{
			if (m_fullScreenUIRecordList.Count == 0) // 防止没有fullScreenUI打开，就开了子UI
			{
                UIOpenRecord.AddUIOpenRecord(m_fullScreenUIRecordList, string.Empty, null);
			}

			var fullScreenRecord = m_fullScreenUIRecordList[m_fullScreenUIRecordList.Count - 1];
            fullScreenRecord.AddSubUIOpenRecord(xui.uiName, cfg);
		}
	}
	
	public void RemoveUIRecord(GameObject ui)
	{
		var xui = ui.GetComponent<XUI>();
		if (xui == null)
		{
			return;
		}
		
		if (m_fullScreenUIRecordList == null || m_fullScreenUIRecordList.Count == 0)
		{
			//可能 m_fullScreenUIRecordList 被 PopLastUI 给 Remove 调了
			return;
		}

		if (xui.isFullScreenType)
		{
            UIOpenRecord.RemoveUIOpenRecord(m_fullScreenUIRecordList, xui.uiName);
		}
		else
		{
			var fullScreenRecord = m_fullScreenUIRecordList[m_fullScreenUIRecordList.Count - 1];
			fullScreenRecord.RemoveUIOpenRecord(xui.uiName);
		}
	}

	private UIOpenRecord PopLastUI()
	{
		if (m_fullScreenUIRecordList == null || m_fullScreenUIRecordList.Count == 0)
		{
			return null;
		}

		int fullScreenUICount = m_fullScreenUIRecordList.Count;
		UIOpenRecord lastFullScreenUIRecord = m_fullScreenUIRecordList[fullScreenUICount - 1];
		UIOpenRecord lastSubUIRecord = lastFullScreenUIRecord.PopUIOpenRecord();
		if (lastSubUIRecord == null)
		{
			// 没有子UI打开
			// 把fullScreenUI删掉
			m_fullScreenUIRecordList.RemoveAt(fullScreenUICount - 1);
			return lastFullScreenUIRecord;
		}
		else
		{
			// 先把最后一个SubUI 弹出来
			return lastSubUIRecord;
		}
	}

    public void ShowSubUI(GameObject fullScreenUI)
	{
		if (m_fullScreenUIRecordList == null || m_fullScreenUIRecordList.Count == 0)
		{
			return;
		}

		var xui = fullScreenUI.GetComponent<XUI>();
		if (xui == null)
		{
			return;
		}

		int fullScreenUICount = m_fullScreenUIRecordList.Count;
		UIOpenRecord lastFullScreenUIRecord = m_fullScreenUIRecordList[fullScreenUICount - 1];

		if (lastFullScreenUIRecord.uiName == xui.uiName)
		{
			UIOpenRecord lastSubUIRecord = lastFullScreenUIRecord.PopUIOpenRecord();
			if (lastSubUIRecord != null)
			{
				UIMgr.instance.ShowUI(lastSubUIRecord.uiName);
			}
		}
	}

	private IEnumerator _BackToLastUIAsync()
	{
		var lastRecord = PopLastUI();
		if (lastRecord != null)
		{
			UIMgr.instance.SystemCloseUI(lastRecord.uiName);
		}
		yield return GlobalManager.instance.StartCoroutine(ShowLastUIAsync());
	}

	// 返回到上一个UI
	public void BackToLastUI()
	{
		GlobalManager.instance.StartCoroutine(_BackToLastUIAsync());
	}
	
	public IEnumerator BackToLastUIAsync()
	{
		yield return GlobalManager.instance.StartCoroutine(_BackToLastUIAsync());
	}

	private IEnumerator _ShowLastUIAsync()
	{
		if (m_fullScreenUIRecordList == null || m_fullScreenUIRecordList.Count == 0)
		{
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("MainUI", null, false));
			yield break;
		}

		int fullScreenUICount = m_fullScreenUIRecordList.Count;
		UIOpenRecord lastFullScreenUIRecord = m_fullScreenUIRecordList[fullScreenUICount - 1];
		UIOpenRecord lastSubUIRecord = lastFullScreenUIRecord.PopUIOpenRecord();
		if (lastSubUIRecord == null)
		{
			// 没有子UI打开
			// 把fullScreenUI删掉
			m_fullScreenUIRecordList.RemoveAt(fullScreenUICount - 1);
		
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(lastFullScreenUIRecord.uiName, lastFullScreenUIRecord.cfg, false));
		}
		else
		{
			if (!UIMgr.instance.IsUIActive(lastFullScreenUIRecord.uiName))
			{
				yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(lastFullScreenUIRecord.uiName, lastFullScreenUIRecord.cfg, false));
			}
			 
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(lastSubUIRecord.uiName, lastSubUIRecord.cfg, false));
		}
	}

	// 显示上一个UI(不关闭)
	public void ShowLastUI()
	{
		GlobalManager.instance.StartCoroutine(_ShowLastUIAsync());
	}
	
	public IEnumerator ShowLastUIAsync()
	{
		yield return GlobalManager.instance.StartCoroutine(_ShowLastUIAsync());
	}
}
