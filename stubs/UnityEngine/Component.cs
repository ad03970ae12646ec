// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (not the Unity engine): the lifecycle runs by
// reflection through PlayerLoop; coroutines, Invoke and InvokeRepeating are scheduled there too.
using System;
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
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public bool CompareTag(string t) { return m_gameObject.CompareTag(t); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object value) { m_gameObject.BroadcastMessage(methodName, value); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, value, options); }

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

        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject.activeInHierarchy; } }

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

        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = PlayerLoop.CallMethod(this, methodName, value) as IEnumerator;
            if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
        public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutines(this, methodName); }
        public void StopCoroutine(IEnumerator routine) { PlayerLoop.StopCoroutine(this, routine); }
        public void StopCoroutine(Coroutine routine) { PlayerLoop.StopCoroutine(this, routine); }
        public void StopAllCoroutines() { PlayerLoop.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { PlayerLoop.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { PlayerLoop.CancelInvoke(this, methodName); }
        public bool IsInvoking(string methodName) { return PlayerLoop.IsInvoking(this, methodName); }
        public bool IsInvoking() { return PlayerLoop.IsInvoking(this, null); }

        public static void print(object message) { Debug.Log(message); }
    }
}
