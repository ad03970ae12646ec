/*
 * Holders that destroy the Unity objects they own when disposed; UnOwn only forgets them and
 * leaves their lifetime to the caller.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UnityResourceOwner<T> : IDisposable where T : UnityEngine.Object
{
    private T m_resource;

    public T value
    {
        get { return m_resource; }
    }

    public virtual void Dispose()
    {
        if (m_resource)
        {
            UnityEngine.Object.Destroy(m_resource);
            m_resource = null;
        }
    }

    /// <summary>
    /// Destroys the object held before, if any, then takes the new one.
    /// </summary>
    public void Own(T res)
    {
        Dispose();
        m_resource = res;
    }

    public void UnOwn()
    {
        m_resource = null;
    }
}

public class UnityResourcesOwner<T> : IDisposable where T : UnityEngine.Object
{
    private List<T> m_resources = new List<T>();

    public virtual void Dispose()
    {
        foreach (var item in m_resources)
        {
            UnityEngine.Object.Destroy(item);
        }
        m_resources.Clear();
    }

    /// <summary>
    /// Duplicates are kept, so an object added twice has Destroy called twice on Dispose.
    /// </summary>
    public void Own(T res)
    {
        m_resources.Add(res);
    }

    public void UnOwn()
    {
        m_resources.Clear();
    }
}
