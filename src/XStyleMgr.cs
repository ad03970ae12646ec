/*
 * Singleton that looks sprites up across a list of NGUI atlases, creates and frees widget
 * templates through ResourceObjectPool under a "cssRoot/" path prefix, and reads named style
 * sections from the "css" config. GetAtlas returns the first atlas in list order that has the
 * sprite, so when names are duplicated the earlier atlas wins.
 */
using UnityEngine;
using System.Collections.Generic;

public class XStyleMgr : MonoBehaviour
{
	public List<UIAtlas> atlasList = new List<UIAtlas>();
	
	// 单例模式
	// instance
	static private XStyleMgr _instance;
 
    public static XStyleMgr instance
    {
        get { return _instance; }
    }

	public UISpriteData GetSprite(string spriteName)
	{
		UIAtlas atlas = GetAtlas(spriteName);
		if (atlas != null)
		{
			return atlas.GetSprite(spriteName);
		}

		return null;
	}

	public UIAtlas GetAtlas(string spriteName)
	{
		foreach(var atlas in atlasList)
		{
			if (atlas.GetSprite(spriteName) != null)
			{
				return atlas;
			}
		}
		
		return null;
	}
 
    //变量定义：cssRoot
    public GameObject m_cssRoot;
    
    void Awake()
    {
        _instance = this;
    }

	public T AddWidget<T>(GameObject parent, string template_name) where T :Component
    {
        GameObject go = AddWidget(parent, template_name);
        if(go)
            return go.GetComponent<T>();

        return null;
    }

	public GameObject AddWidget(GameObject parent, string template_name)
	{
		// Example: "button" becomes "cssRoot/button"; a name that already has the prefix is kept
		// as it is.
		if (!template_name.StartsWith("cssRoot/"))
		{
			template_name = "cssRoot/" + template_name;
		}
		
		// 从对象池中生成
		return ResourceObjectPool.instance.Allocate(parent, template_name);
	}
 
    public void DestroyWidget(GameObject ui)
    {
		UIWidget uiWidget = ui.GetComponent<UIWidget>();
		if (uiWidget != null)
		{
			// Alpha is reset to 1 before the object goes back to the pool, so the pooled object is
			// stored at full alpha.
			uiWidget.alpha = 1;
		}
		
		// 从对象池中删除
		ResourceObjectPool.instance.Free(ui);
    }

	JsonTree m_css;
	public JsonTree GetCSS(string name)
	{
		// The config is loaded on the first call and cached for later calls.
		if (m_css == null)
		{
			m_css = ConfigManager.GetConfig("css");
		}
		
		return m_css.GetSubJsonTree(name);
	}
}
