/*
 * Declares the callback signatures the game uses for events, UI results, scene loading, timed
 * sequences, object pools and plain calls; the IEnumerator ones can run as Unity coroutines.
 */
using System.Collections;
using UnityEngine;

// 事件回调
public delegate void CsCallbackFunc(XEvent e);

// UI回调，ps 为结果参数（如消息框的 btnIndex）
public delegate void UIEventCallback(JsonTree ps);

// 场景加载完成回调
public delegate IEnumerator LoadCallback(string eventName, JsonTree ps);

public delegate void TimeSequenceCallBack(object userdata, int index);

public delegate void DynamicTimeSequenceCallBack(object userdata);

// 对象池创建对象
public delegate GameObject ObjectCreateCallback();

public delegate IEnumerator CoRoutineDelegate();

public delegate void StdCallbackFunc();
