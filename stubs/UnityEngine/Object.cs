// Stand-in for UnityEngine.Object (not the Unity engine): a destroyed object compares equal to null and is
// false in `if (obj)`; Destroy takes effect at the end of the frame; Instantiate deep-copies a GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal bool m_destroyed;
        readonly int m_id = ++s_nextId;

        public virtual string name { get; set; }


        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_destroyed); }
        public override int GetHashCode() { return m_id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }

        internal virtual void DestroyNow() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // A component or object below the root marks its whole root here; Unity applies
            // DontDestroyOnLoad only to root objects and warns when given a child.
            if (go) go.transform.root.gameObject.m_dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            T copy = Instantiate(original);
            (copy as GameObject ?? (copy as Component)?.gameObject)?.transform.SetParent(parent, false);
            return copy;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original);
            GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
            if (go) { go.transform.position = position; go.transform.rotation = rotation; }
            return copy;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return Cloner.Clone(go);
            if (original is Component c)
            {
                GameObject copy = Cloner.Clone(c.gameObject);
                return copy.GetComponent(c.GetType());
            }
            // MemberwiseClone also copies the readonly m_id, so the copy has the source's hash
            // code, while Unity gives every instantiated object its own instance id.
            Object o = (Object)original.MemberwiseClone();
            return o;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.AllSceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }
    }

    // Instantiate: a copy of the hierarchy, each component copied as Unity serializes it (public and
    // [SerializeField] fields), references into the copied hierarchy pointing at the copies.
    static class Cloner
    {
        public static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyObjects(original, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            }
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            copy.Activate(null);
            return copy;
        }

        static GameObject CopyObjects(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            // Each copied object keeps its source's name, the root included; Unity names the
            // instantiated root after the original with "(Clone)" appended.
            GameObject go = new GameObject(src.name, parent);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.m_components)
            {
                if (c is Transform) continue;
                Component nc = go.AttachComponent(c.GetType());
                if (nc is Behaviour nb) nb.m_enabled = ((Behaviour)c).m_enabled;
                map[c] = nc;
            }
            foreach (Transform child in src.transform.m_children)
            {
                GameObject cgo = CopyObjects(child.gameObject, go.transform, map);
                cgo.transform.localPosition = child.localPosition;
                cgo.transform.localRotation = child.localRotation;
                cgo.transform.localScale = child.localScale;
            }
            return go;
        }

        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), true)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is Array arr)
            {
                Array na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; ++i) na.SetValue(CopyValue(arr.GetValue(i), map), i);
                return na;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) nl.Add(CopyValue(e, map));
                return nl;
            }
            // Any other reference, such as an instance of a [Serializable] class, is shared
            // between source and copy here, while Unity's Instantiate gives the copy its own deep
            // copy of such a field.
            return v;
        }
    }
}
