/*
 * Runs a coroutine through a wrapper that captures a result. The first yielded value whose runtime
 * type is exactly T becomes Value and ends the wrapper, while other yields pass through to Unity.
 * An exception from the inner routine is stored and rethrown when Value is read.
 */
using UnityEngine;
using System.Collections;

public class Coroutine<T>
{
    private T returnVal;
    private System.Exception e;
    public UnityEngine.Coroutine coroutine;

    public Coroutine()
    {

    }
	
    public T Value
    {
        get { if (e != null) throw e;  return returnVal; }
    }
	
    public System.Collections.IEnumerator InternalRoutine(System.Collections.IEnumerator coroutine)
    {
        while (true)
        {
            try
            {
                if (!coroutine.MoveNext())
                    break;
            }
            catch (System.Exception e)
            {
                this.e = e;
                break;
            }
            object yielded = coroutine.Current;
            if (yielded != null && yielded.GetType() == typeof(T))
            {
                returnVal = (T)yielded;
                yield break;
            }
            yield return coroutine.Current;
        }
    }
}

public static class MonoBehaviorExt
{
    public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour obj, System.Collections.IEnumerator coroutine)
    {
        Coroutine<T> coroutineObj = new Coroutine<T>();
        // Callers yield on the returned coroutine field and read Value afterwards; before
        // completion Value is default(T).
        coroutineObj.coroutine = obj.StartCoroutine(coroutineObj.InternalRoutine(coroutine));
        return coroutineObj;
    }
}
