/*
 * Typed System.WeakReference: Target casts back to T, null after collection.
 */
using System;

class WeakReference<T> : WeakReference where T : class
{
    public WeakReference(T target) : base(target)
    {
    }
 
    public new T Target
    {
        get { return (T) base.Target; }
    }
}
