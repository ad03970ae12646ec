/*
 * Keeps a GameObject's properties in a JsonTree addressed by dotted paths and announces changes
 * through the EventController on the same GameObject. The typed setters compare with the stored
 * value and write only when it differs, then, if asked, fire property_change.<path>; the getters
 * read straight from the tree. UpdatePropertySet applies a whole change tree at once and fires a
 * single tree event. The controller is cached in OnStart, so events can only be fired after that.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("Engine/PropController")]
public class PropController : XSmartBehaviour
{
    public PropController() : base()
    {
    }
    EventController m_eventCtrl;
    /// <summary>
    /// Starts empty so that getters and setters work before SetJson supplies a tree.
    /// </summary>
    JsonTree m_jsonTree = new JsonTree();
    protected override void OnStart()
    {
        base.OnStart();
        // Every Fire method depends on this lookup; with no EventController on the GameObject they
        // throw NullReferenceException.
        m_eventCtrl = gameObject.GetComponent<EventController>();
    }

    protected override void OnFrameUpdate()
    {
        base.OnFrameUpdate();
    }

    /// <summary>
    /// construct from json
    /// </summary>
    /// <param name="cfg"></param>
    public void SetJson(JsonTree cfg)
    {
        // Replaces the tree by reference without firing events, so later setters write into the
        // caller's tree.
        m_jsonTree = cfg;
    }

    /// <summary>
    /// get the json tree
    /// </summary>
    /// <returns></returns>
    public JsonTree __GetJsonTree()
    {
        return m_jsonTree;
    }
    /// <summary>
    /// set the string value of prop-tree by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="value"></param>
    /// <param name="fireEvent"></param>
    public void SetString(string path, string value, bool fireEvent)
    {
        string ori_value = m_jsonTree.GetString(path);
        // An unchanged value neither writes nor fires, so listeners only see real changes.
        if(ori_value != value)
        {
            m_jsonTree.SetString(path, value);
			if(fireEvent)
            	FirePropertyChangeEvent(path);
        }
    }

    /// <summary>
    /// set the int value of prop-tree by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="value"></param>
    /// <param name="fireEvent"></param>
    public void SetInt(string path, int value, bool fireEvent)
    {
        int ori_value = m_jsonTree.GetInt(path);
        if(ori_value != value)
        {
            m_jsonTree.SetInt(path, value);
			if(fireEvent)
            	FirePropertyChangeEvent(path);
        }
    }

    /// <summary>
    /// set the float value of prop-tree by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="value"></param>
    /// <param name="fireEvent"></param>
    public void SetFloat(string path, float value, bool fireEvent)
    {
        float ori_value = m_jsonTree.GetFloat(path);
        // This is an exact float comparison, so any difference, however small, counts as a change.
        if(ori_value != value)
        {
            m_jsonTree.SetFloat(path, value);
			if(fireEvent)
            	FirePropertyChangeEvent(path);
        }
    }

    /// <summary>
    /// set the bool value
    /// </summary>
    /// <param name="path"></param>
    /// <param name="value"></param>
    /// <param name="fireEvent"></param>
    public void SetBool(string path, bool value, bool fireEvent)
    {
        bool ori_value = m_jsonTree.GetBool(path);
        if (ori_value != value)
        {
            m_jsonTree.SetBool(path, value);
            if (fireEvent)
                FirePropertyChangeEvent(path);
        }
    }
    public void SetTime(string path, DateTime value, bool fireEvent)
    {
        // Unlike the typed setters, SetTime and the JSON-string SetJson write and fire without
        // comparing with the old value.
        m_jsonTree.SetTime(path, value);
        if (fireEvent)
            FirePropertyChangeEvent(path);
    }
    /// <summary>
    /// set the string-json value of prop-tree by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="value"></param>
    /// <param name="fireEvent"></param>
    public void SetJson(string path, string value, bool fireEvent)
    {
        m_jsonTree.SetJsonString(path, value);
		if(fireEvent)
       		FirePropertyChangeEvent(path);
    }

    /// <summary>
    /// set the pointer value of prop-tree by path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="value"></param>
    /// <param name="fireEvent"></param>
    public void SetObject(string path, object value, bool fireEvent)
    {
        object ori_value = m_jsonTree.GetObject(path);
        // This is reference comparison on object: two boxed ints that both hold 5 are different,
        // so boxed values always write and may fire.
        if(ori_value != value)
        {
            m_jsonTree.SetObject(path, value);
			if(fireEvent)
            	FirePropertyChangeEvent(path);
        }
    }

    public void SetSubJsonTree(string path, JsonTree value, bool fireEvent)
    {
        JsonTree ori_value = m_jsonTree.GetSubJsonTree(path);
        if (ori_value != value)
        {
            m_jsonTree.SetSubJsonTree(path, value);
            if (fireEvent)
                FirePropertyChangeEvent(path);
        }
    }

    /// <summary>
    /// set or change the prototype of the prop-tree
    /// </summary>
    /// <param name="proto"></param>
    public void SetPrototype(JsonTree proto)
    {
        m_jsonTree.prototype = proto;
    }

    /// <summary>
    /// fire a event when the field is changed
    /// </summary>
    /// <param name="path"></param>
	public void FirePropertyChangeEvent(string path)
	{
		// For path hp.max the event is property_change.hp.max, with JsonTree.Empty as the payload.
		string event_path = "property_change." + path;
		m_eventCtrl.FireEvent(event_path, JsonTree.Empty);
	}

    /// <summary>
    /// fire a event when change the field
    /// </summary>
    /// <param name="events"></param>
    public void FirePropertyChangeEvent(JsonTree events)
    {
        // The whole change tree goes to the EventController under the property_change prefix in
        // one call that covers all changed paths.
        m_eventCtrl.FireEventTreeRecursive(events, "property_change");
    }

    /// <summary>
    /// fire a event when change the field
    /// </summary>
    /// <param name="path"></param>
	public void FirePropertyChangeEvent(string path, JsonTree p)
	{
		string event_path = "property_change." + path;
		m_eventCtrl.FireEvent(event_path, p);
	}

	public void SetPropertyChangeEventListener(string path, MonoBehaviour b, CsCallbackFunc func)
	{
        string event_path = "property_change";
        // An empty path listens on property_change itself rather than on one property.
        if (path != string.Empty)
            event_path += "." + path;
		// Looks the EventController up through the GameObject at call time instead of using the
		// field set in OnStart.
		gameObject.GetEventController().SetEventListener(event_path, b, func);
	}

    public string GetString(string path)
    {
        return m_jsonTree.GetString(path);
    }
    public string GetString(string path, string def)
    {
        return m_jsonTree.GetString(path, def);
    }
    public int GetInt(string path)
    {
        return m_jsonTree.GetInt(path);
    }
   public int GetInt(string path, int def)
    {
        return m_jsonTree.GetInt(path, def);
    }
   public float GetFloat(string path)
    {
        return m_jsonTree.GetFloat(path);
    }
   public float GetFloat(string path, float def)
   {
       return m_jsonTree.GetFloat(path, def);
   }
   public bool GetBool(string path)
   {
       return m_jsonTree.GetBool(path);
   }
   public bool GetBool(string path, bool def)
   {
       return m_jsonTree.GetBool(path, def);
   }

   public DateTime GetTime(string path)
   {
       return m_jsonTree.GetTime(path);
   }
    public string GetJson(string path)
    {
       return m_jsonTree.GetJson(path);
   }

   public object GetObject(string path)
   {
       return m_jsonTree.GetObject(path);
   }

   public JsonTree GetSubJsonTree(string path)
   {
       return m_jsonTree.GetSubJsonTree(path);
   }

	public void UpdatePropertySet(JsonTree change_set)
    {
        // A null change set does nothing and fires nothing.
        if (change_set == null)
            return;
        JsonTree temp_change_set = new JsonTree();
        List<string> removed_keys = new List<string>();
        foreach (KeyValuePair<string, object> kv in change_set)
        {
            // A null value marks the key for removal; keys are removed only after the loop over
            // the change set.
            if (kv.Value == null)
            {
                removed_keys.Add(kv.Key);
            }
            else
            {
                // Written without its own event; the single tree event below covers every key.
                SetObject(kv.Key, kv.Value, false);
            }
            // Removed keys are copied into the event tree as well. For example, {hp: 10, buff:
            // null} sets hp, drops buff and reports both.
            temp_change_set.SetObject(kv.Key, kv.Value);
        }
        foreach (string k in removed_keys)
        {
            m_jsonTree.Remove(k);
        }
		FirePropertyChangeEvent(temp_change_set);
    }

    public JsonTree GetHero(string uid)
    {
        JsonTree hero = GetSubJsonTree("hero"+"."+uid);
        // The prototype is looked up once from the object config using the hero's id string and
        // stays on the sub-tree, so later calls skip the lookup.
        if (hero.prototype == null)
        {
            string proto = hero.GetString("id");
            hero.prototype = ConfigManager.GetConfig("object", proto);
        }
        return hero;
    }
    public bool IsEnemyHero(GameObject hero)
    {
        // Heroes are enemies when their camp strings differ; the other GameObject's camp is read
        // through its own PropController.
        return GetString("camp") != hero.GetPropController().GetString("camp");
    }

    [ContextMenu("Show JsonTree")]
    void ShowJsonTree()
    {
        Debug.Log(m_jsonTree.ToString());
    }
    [ContextMenu("Is MainActor Hero")]
    void TestShowCamp()
    {
        // Logs both battle camps and then this object's own camp for comparison.
        Debug.Log(GlobalManager.instance.currentBattleState.aPlayerCamp);
        Debug.Log(GlobalManager.instance.currentBattleState.bPlayerCamp);
        Debug.Log(GetString("camp"));
    }
}
