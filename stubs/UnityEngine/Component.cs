// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (not the Unity engine): the lifecycle runs by
// reflection through PlayerLoop; coroutines, Invoke and InvokeRepeating are scheduled there too.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public bool CompareTag(string t) { return m_gameObject.CompareTag(t); }


        internal virtual void OnActivated() { m_awoken = true; }
        internal virtual void OnDeactivated() { }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (m_gameObject != null && !(this is Transform))
            {
                if (m_gameObject.activeInHierarchy) OnDeactivated();
                OnDestroyed();
                m_gameObject.m_components.Remove(this);
            }
            m_destroyed = true;
        }

        internal virtual void OnDestroyed() { }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (!m_awoken || m_destroyed || !m_gameObject.activeInHierarchy || m_gameObject.isAsset) return;
                if (value) PlayerLoop.Call(this, "OnEnable");
                else PlayerLoop.Call(this, "OnDisable");
            }
        }


        internal override void OnActivated()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                PlayerLoop.Register(this);
                PlayerLoop.Call(this, "Awake");
            }
            if (m_enabled && !m_destroyed && m_gameObject.activeInHierarchy) PlayerLoop.Call(this, "OnEnable");
        }

        internal override void OnDeactivated()
        {
            if (m_awoken && m_enabled) PlayerLoop.Call(this, "OnDisable");
            if (this is MonoBehaviour mb) PlayerLoop.StopCoroutines(mb, null);
        }

        internal override void OnDestroyed()
        {
            if (m_awoken) PlayerLoop.Call(this, "OnDestroy");
            PlayerLoop.Unregister(this);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;


        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = PlayerLoop.CallMethod(this, methodName, value) as IEnumerator;
            if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutines(this, methodName); }
        public void StopCoroutine(Coroutine routine) { PlayerLoop.StopCoroutine(this, routine); }

        public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }

    }
}
