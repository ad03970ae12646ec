/*
 * Reuses plain objects through a stack: Allocate pops the most recently freed object or creates
 * one with new, and runs the optional init action on either. Free calls the object's Reset before
 * pushing it back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// 一个简易对象池
/// </summary>
public class SimplePool<T> where T : class, IResetable, new()
{
    Stack<T> m_cache;
	System.Action<T>	m_initAction;
   
    public SimplePool(Action<T> initAction)
    {
        m_cache = new Stack<T>();
		m_initAction = initAction;
    }

    public SimplePool()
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
			if(m_initAction != null)
            	m_initAction(obj);
			return obj;
        }
		obj = new T();
		if(m_initAction != null)
       		m_initAction(obj);
		return obj;
    }

	/// <summary>
	/// 回收对象
	/// </summary>
	/// <param name="obj"></param>
    public void Free(T obj)
    {
        obj.Reset();
        // There is no size cap and no duplicate check, so freeing one object twice lets two later
        // Allocate calls return the same instance.
        m_cache.Push(obj);
    }
}
