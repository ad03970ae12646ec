/*
 * Keeps a FIFO queue of inactive GameObjects for one pooled type, all parked under one node. Free
 * deactivates an in-use object and queues it. Allocate dequeues one, marks its PoolController as
 * reused, places it and reactivates it; when the queue is empty it returns null, and the caller
 * must build a new object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CacheObjectList
{
    public CacheObjectList( GameObject node )
    {
        m_poolNode = node;
    }

    GameObject m_poolNode; // 实际挂载节点
    Queue<GameObject> m_freeList = new Queue<GameObject>();

    public float last_allocate_time
    {
        get;
        private set;
    }

    public void Free( GameObject go )
    {

        // The component is added if absent, so the asserts below also fail for an object that
        // never came from a pool, because a new component starts FREE.
        PoolController ctrl = go.CheckAddComponent<PoolController>();
        GlobalManager.Assert( ctrl.state == PoolController.STATE.IN_USE );
        GlobalManager.Assert( ctrl.pool == this );

        go.BroadcastMessage( "OnDestroyObject", null, SendMessageOptions.DontRequireReceiver );
        go.SetParent( m_poolNode );
        go.SetActive( false );
        GameObject.DontDestroyOnLoad(go);

        m_freeList.Enqueue( go );

    }

	public GameObject Allocate ( GameObject parent, Vector3 pos, Quaternion orient )
	{
        if ( m_freeList.Count == 0 )
        {
            return null;
        }

        // The time is stamped only on a successful dequeue, so a cache that keeps returning null
        // still counts as idle for UnloadUnusedObjects.
        last_allocate_time = Time.time;
        GameObject go = m_freeList.Dequeue();
        PoolController ctrl = go.GetComponent<PoolController>();
        ctrl.Reuse();

        
        if ( parent != null )
        {
            go.SetParent( parent );
        }
        else
        {
            go.SetParent( GlobalManager.sceneRoot );
        }
        go.SetPosition( pos );
        go.SetOrientation( orient );
        go.transform.localScale = Vector3.one;

        go.SetActive( true );
        go.BroadcastMessage( "OnCreateObject", null, SendMessageOptions.DontRequireReceiver );

        return go;
	}
	
	public int cache_size
	{
		get { return m_freeList.Count; }
	}
	
	public void UnloadObjects()
	{
        // The count is captured first because Dequeue shrinks the queue; the loop destroys every
        // parked object.
        int size = m_freeList.Count;
        for ( int i =0; i < size; ++i )
        {
            GameObject go = m_freeList.Dequeue();
            GameObject.DestroyImmediate(go);
        }
	}
}
