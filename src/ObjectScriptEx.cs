/*
 * A scripting helper that wraps a GameObject. It finds children by name or index and wraps them in
 * their own ObjectScriptEx. It reads and writes the first label, button or slider found by
 * GetComponentInChildren, and keeps a per-object store of named values. Most helpers do not check
 * for null, so the matching component must be there.
 */
using UnityEngine;


public class ObjectScriptEx: MonoBehaviour
{
	/// <summary>
	/// The user data lives in this component, so it stays with the wrapped object.
	/// </summary>
	JsonTree m_ps = new JsonTree();
	
	public ObjectScriptEx()
	{
	}

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{

	}

	public GameObject FindSubObject(string name)
	{
		return gameObject.FindSubObjectRecursive(name);
	}

	public ObjectScriptEx FindSubObjectEx(string name)
	{
		GameObject go = FindSubObject(name);
		// Returns null, not a wrapper, when no child by that name exists.
		if (go == null)
			return null;
		

		return go.CheckAddComponent<ObjectScriptEx>();
	}

	public void SetActive(bool a)
	{
		gameObject.SetActive(a);
	}

	public bool IsActive()
	{
		return gameObject.activeSelf;
	}

	public int GetSubObjectCount()
	{
		return transform.childCount;
	}

	public GameObject GetSubObject(int k)
	{
		// k must be from 0 to GetSubObjectCount() - 1. Otherwise Unity's GetChild throws.
		return transform.GetChild(k).gameObject;
	}

	public ObjectScriptEx GetSubObjectEx(int k)
	{
		return transform.GetChild(k).gameObject.CheckAddComponent<ObjectScriptEx>();
	}

	public JsonTree GetSubJsonTree(string name)
	{
		// Needs a PropController on this same object.
		return GetComponent<PropController>().GetSubJsonTree(name);
	}

	public void SetButtonSprite(string name)
	{
		UIButton btn = gameObject.GetComponentInChildren<UIButton>();
		btn.normalSprite = name;
	}

	public void SetButtonEnable(bool e)
	{
		gameObject.GetComponentInChildren<UIButton>().isEnabled = e;
	}

	public bool IsButtonEnabled()
	{
		return gameObject.GetComponentInChildren<UIButton>().isEnabled;
	}

	public void SetUserData(string name, object value)
	{
		m_ps.SetObject(name, value);
	}

	public object GetUserData(string name)
	{
		return m_ps.GetObject(name);
	}

	public string GetLabelText()
	{
		return gameObject.GetComponentInChildren<UILabel>().text;
	}

	public void SetLabelText(string text)
	{
		gameObject.GetComponentInChildren<UILabel>().text = text;
	}

	public UILabel FindLabel()
	{
		return gameObject.GetComponentInChildren<UILabel>();
	}



	public void SetXLabelText(string text)
	{

		// Looks for a descendant named "Value", not the first label. If none is found, it logs an
		// error and changes nothing.
		GameObject l = gameObject.FindSubObjectRecursive("Value");
		if (l == null)
		{
			Debug.LogError("XLabel cannot find the UILabel component name 'Value', please check your XLable ");
			return;
		}
		l.GetComponent<UILabel>().text = text;
	}

	//deal with the HpBar
	public void SetProccessBar (float currentValue, float maxValue)
	{
		// The slider gets the ratio, so 30 of 120 gives 0.25. A maxValue of 0 does not throw; the
		// float division gives Infinity or NaN.
		gameObject.GetComponentInChildren<UISlider>().value = currentValue/maxValue;
	}
	public void SetProccessBar (float f)
	{
		gameObject.GetComponentInChildren<UISlider>().value = f;
	}
	// for skin-manager
	public ObjectScriptEx FindButtonEx()
	{
		// Returns the wrapper for the object that holds the first button, which may be this object
		// or a child.
		return gameObject.GetComponentInChildren<UIButton>().gameObject.CheckAddComponent<ObjectScriptEx>();
	}
	
	public void RemoveAllChildren()
	{
		UIMgr.instance.RemoveAllChildren(gameObject);
	} 
}
