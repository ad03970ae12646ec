// Stand-in for UnityEngine.GameObject (not the Unity engine): components, activation with the lifecycle
// calls Unity makes (Awake and OnEnable on activation, OnDisable on deactivation), messages by method name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        static readonly List<GameObject> s_all = new List<GameObject>();
        internal static int s_building;

        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroy;
        internal bool m_isAsset;
        readonly Transform m_transform;

        /// <summary>
        /// Any string is accepted as a tag in this stub; Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, (Transform)null) { }

        internal GameObject(string name, Transform parent)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (parent != null) m_transform.SetParent(parent, false);
            s_all.Add(this);
        }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (GameObject go in s_all.ToArray())
                if (!go.m_destroyed && !go.isAsset) yield return go;
        }

        internal bool isAsset { get { return transform.root.gameObject.m_isAsset; } }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        /// <summary>
        /// Compares the strings only; Unity also reports an error when the tag being compared is
        /// not defined in the project.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        // activeSelf changes first, so OnDisable already sees the object inactive (and a SetActive(false) from
        // inside it changes nothing)
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (!value && wasActive) DeactivateTree();
            if (value && activeInHierarchy) Activate(null);
        }

        // Awake then OnEnable for every component of the subtree that is now active in the scene.
        internal void Activate(Transform stop)
        {
            if (s_building > 0 || isAsset || !activeInHierarchy) return;
            ActivateTree();
        }

        void ActivateTree()
        {
            if (!m_activeSelf || m_destroyed) return;
            foreach (Component c in m_components.ToArray()) c.OnActivated();
            foreach (Transform child in m_transform.m_children.ToArray()) child.m_gameObject.ActivateTree();
        }

        internal void Deactivate()
        {
            if (m_activeSelf) DeactivateTree();
        }

        void DeactivateTree()
        {
            foreach (Transform child in m_transform.m_children.ToArray()) child.m_gameObject.Deactivate();
            foreach (Component c in m_components.ToArray()) c.OnDeactivated();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = AttachComponent(type);
            if (s_building == 0 && !isAsset && activeInHierarchy) c.OnActivated();
            return c;
        }

        internal Component AttachComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return GetComponentsInChildren<T>(true, false); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive, true);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false, true); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive, true); }
        /// <summary>
        /// Walks inactive ancestors too and returns their components, whereas Unity's overload
        /// without includeInactive returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                T c = t.m_gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        T[] GetComponentsInChildren<T>(bool includeInactive, bool recurse)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive, recurse);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive, bool recurse)
        {
            if (m_destroyed || (!includeInactive && !activeInHierarchy)) return;
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T t) list.Add(t);
            if (!recurse) return;
            foreach (Transform child in m_transform.m_children) child.m_gameObject.Collect(list, includeInactive, true);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Broadcast(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }


        bool Broadcast(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            bool received = Send(methodName, value);
            foreach (Transform child in m_transform.m_children.ToArray()) received |= child.m_gameObject.Broadcast(methodName, value);
            return received;
        }

        internal bool Send(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed) received |= PlayerLoop.CallMessage(mb, methodName, value);
            }
            return received;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in AllSceneObjects())
                {
                    if (go.transform.m_parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in AllSceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
        /// for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in AllSceneObjects())
                if (go.tag == tag && go.activeInHierarchy) found.Add(go);
            return found.ToArray();
        }


        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (activeInHierarchy) Deactivate();
            foreach (Transform child in m_transform.m_children.ToArray()) child.m_gameObject.DestroyNow();
            foreach (Component c in m_components.ToArray()) c.DestroyNow();
            if (m_transform.m_parent != null) m_transform.m_parent.m_children.Remove(m_transform);
            m_transform.m_parent = null;
            m_destroyed = true;
            s_all.Remove(this);
        }
    }
}
