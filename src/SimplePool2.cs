/*
 * Works like the stack-based reuse in SimplePool, but without the IResetable constraint; the
 * optional reset action stands in for Reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// 一个简易对象池
/// </summary>
public class SimplePool2<T> where T : class, new()
{
    Stack<T> m_cache;
    Action<T>	m_resetAction;
   
    public SimplePool2(Action<T> resetAction)
    {
        m_cache = new Stack<T>();
        m_resetAction = resetAction;
    }

    public SimplePool2()
    {
        m_cache = new Stack<T>();
    }

	/// <summary>
	/// 分配对象
	/// </summary>
	/// <returns></returns>
    public T Allocate()
    {
        T obj;
        if (m_cache.Count > 0)
        {
            obj = m_cache.Pop();
			if(m_resetAction != null)
            	m_resetAction(obj);
			return obj;
        }
		obj = new T();
		if(m_resetAction != null)
       		m_resetAction(obj);
		return obj;
    }

	/// <summary>
	/// 回收对象
	/// </summary>
	/// <param name="obj"></param>
    public void Free(T obj)
    {
        // The reset action runs here and again in Allocate, so a reused object gets it twice and a
        // new one gets it once.
        if (m_resetAction != null)
            m_resetAction(obj);
        m_cache.Push(obj);
    }
}
