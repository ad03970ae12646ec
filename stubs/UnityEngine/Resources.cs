// Stand-in for UnityEngine.Resources and TextAsset (not the Unity engine). Resources.Load(path) reads the folder
// Resources/ beside the program: <path>.json|.txt|.bytes as TextAsset, <path>.prefab as a GameObject asset in the
// view format (one object a line, two spaces of indent a level, the name, then `Type(field=value,...)`;
// `GameObject(tag=...,layer=...)` sets the object's own tag and layer; a Vector3 is written "x y z", e.g.
// `Transform(localPosition="0 0 10")`).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, List<GameObject>> s_roots = new Dictionary<string, List<GameObject>>();

        public static string root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            Object asset;
            if (!s_cache.TryGetValue(path, out asset))
            {
                asset = LoadFile(path);
                if (asset != null) s_cache[path] = asset;
            }
            if (asset == null || type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        /// <summary>
        /// Both methods do nothing in this stub, unlike Unity, where UnloadUnusedAssets frees
        /// assets that nothing references and UnloadAsset frees the given asset's memory. Assets
        /// stay in the path cache for as long as the program runs.
        /// </summary>
        public static void UnloadUnusedAssets() { }
        public static void UnloadAsset(Object asset) { }

        static Object LoadFile(string path)
        {
            string basePath = Path.Combine(root, path);
            return FromFiles(path, ext => File.Exists(basePath + ext) ? File.ReadAllBytes(basePath + ext) : null);
        }

        // the asset that the file <path><ext> makes: .json/.txt/.bytes a TextAsset, .prefab a view, .wav/.ogg/.mp3 a
        // blank audio clip, .png/.jpg a blank texture
        internal static Object FromFiles(string path, Func<string, byte[]> read)
        {
            string name = Path.GetFileName(path);
            foreach (string ext in new[] { ".json", ".txt", ".bytes" })
            {
                byte[] bytes = read(ext);
                if (bytes != null) return new TextAsset(bytes) { name = name };
            }
            byte[] view = read(".prefab");
            if (view != null)
            {
                List<GameObject> roots = ViewLoader.Parse(Encoding.UTF8.GetString(view).Split('\n'));
                return roots.Count > 0 ? roots[0] : null;
            }
            foreach (string ext in new[] { ".wav", ".ogg", ".mp3" })
                if (read(ext) != null) return new AudioClip { name = name };
            foreach (string ext in new[] { ".png", ".jpg" })
                if (read(ext) != null) return new Texture2D(2, 2) { name = name };
            return null;
        }

        // every top-level object of a .prefab file, as assets (not in the scene)
        internal static List<GameObject> LoadRoots(string path)
        {
            if (s_roots.TryGetValue(path, out List<GameObject> roots)) return roots;
            string file = Path.Combine(root, path + ".prefab");
            roots = File.Exists(file) ? ViewLoader.Parse(File.ReadAllLines(file)) : new List<GameObject>();
            s_roots[path] = roots;
            return roots;
        }
    }

    static class ViewLoader
    {
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        struct Pending
        {
            public Component component;
            public MemberInfo member;
            public string path;
            public GameObject root;
        }

        public static List<GameObject> Parse(string[] lines)
        {
            List<GameObject> roots = new List<GameObject>();
            List<Pending> refs = new List<Pending>();
            List<Transform> stack = new List<Transform>();
            GameObject.s_building++;
            try
            {
                foreach (string raw in lines)
                {
                    if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("#")) continue;
                    int indent = 0;
                    while (indent < raw.Length && raw[indent] == ' ') indent++;
                    int level = indent / 2;
                    List<string> tokens = Tokenize(raw.Substring(indent));
                    string name = tokens[0];
                    bool inactive = name.StartsWith("!");
                    if (inactive) name = name.Substring(1);
                    Transform parent = level > 0 && level <= stack.Count ? stack[level - 1] : null;
                    GameObject go = new GameObject(Unquote(name), parent);
                    if (parent == null) { go.m_isAsset = true; roots.Add(go); }
                    go.m_activeSelf = !inactive;
                    if (stack.Count > level) stack.RemoveRange(level, stack.Count - level);
                    stack.Add(go.transform);
                    for (int i = 1; i < tokens.Count; ++i) AddComponent(go, tokens[i], refs, stack[0].gameObject);
                }
            }
            finally
            {
                GameObject.s_building--;
            }
            foreach (Pending p in refs)
            {
                Transform t = p.path.Length == 0 ? p.root.transform : p.root.transform.Find(p.path) ?? InOtherRoot(roots, p.path);
                if (t == null) { Debug.LogError("view reference not found: @" + p.path); continue; }
                Type type = MemberType(p.member);
                object value = type == typeof(GameObject) ? t.gameObject : type == typeof(Transform) ? (object)t : t.gameObject.GetComponent(type);
                SetMember(p.component, p.member, value);
            }
            return roots;
        }

        // a path that starts with another top-level object of the same file (as a prefab names another asset)
        static Transform InOtherRoot(List<GameObject> roots, string path)
        {
            int slash = path.IndexOf('/');
            GameObject other = roots.Find(r => r.name == (slash < 0 ? path : path.Substring(0, slash)));
            return other == null ? null : slash < 0 ? other.transform : other.transform.Find(path.Substring(slash + 1));
        }

        static List<string> Tokenize(string line)
        {
            List<string> tokens = new List<string>();
            StringBuilder cur = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                if (c == ' ' && depth == 0 && !quoted)
                {
                    if (cur.Length > 0) tokens.Add(cur.ToString());
                    cur.Clear();
                    continue;
                }
                cur.Append(c);
            }
            if (cur.Length > 0) tokens.Add(cur.ToString());
            return tokens;
        }

        static void AddComponent(GameObject go, string token, List<Pending> refs, GameObject root)
        {
            int open = token.IndexOf('(');
            string typeName = open < 0 ? token : token.Substring(0, open);
            if (typeName == "GameObject")
            {
                // GameObject(tag=MainCamera,layer=8): the object's own tag and layer
                foreach (string assignment in SplitArgs(token.Substring(open + 1, token.Length - open - 2)))
                {
                    string[] kv = assignment.Split('=');
                    if (kv[0].Trim() == "tag") go.tag = Unquote(kv[1].Trim());
                    else if (kv[0].Trim() == "layer") go.layer = int.Parse(kv[1].Trim(), CultureInfo.InvariantCulture);
                }
                return;
            }
            Type type = FindType(typeName);
            if (type == null) { Debug.LogError("view component type not found: " + typeName); return; }
            Component c = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AttachComponent(type);
            if (open < 0) return;
            foreach (string assignment in SplitArgs(token.Substring(open + 1, token.Length - open - 2)))
            {
                int eq = assignment.IndexOf('=');
                string field = assignment.Substring(0, eq).Trim();
                string value = assignment.Substring(eq + 1).Trim();
                MemberInfo member = FindMember(type, field);
                if (member == null) { Debug.LogError("view field not found: " + typeName + "." + field); continue; }
                if (value.StartsWith("@")) refs.Add(new Pending { component = c, member = member, path = value.Substring(1), root = root });
                else SetMember(c, member, Convert(Unquote(value), MemberType(member)));
            }
        }

        static List<string> SplitArgs(string s)
        {
            List<string> args = new List<string>();
            StringBuilder cur = new StringBuilder();
            bool quoted = false;
            foreach (char c in s)
            {
                if (c == '"') quoted = !quoted;
                if (c == ',' && !quoted)
                {
                    args.Add(cur.ToString());
                    cur.Clear();
                    continue;
                }
                cur.Append(c);
            }
            if (cur.ToString().Trim().Length > 0) args.Add(cur.ToString());
            return args;
        }

        static string Unquote(string s)
        {
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2).Replace("\\n", "\n") : s;
        }

        static Type FindType(string name)
        {
            if (s_types.TryGetValue(name, out Type found)) return found;
            LoadReferencedAssemblies();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
                if (t != null && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
            }
            s_types[name] = found;
            return found;
        }

        // the plug-ins' assemblies load lazily: a view may name a type of one that no code has touched yet
        static void LoadReferencedAssemblies()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (AssemblyName reference in a.GetReferencedAssemblies())
                {
                    try { Assembly.Load(reference); }
                    catch (Exception) { }
                }
            }
        }

        static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo m = (MemberInfo)t.GetField(name, flags | BindingFlags.DeclaredOnly) ?? t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (m != null) return m;
            }
            return null;
        }

        static Type MemberType(MemberInfo m) { return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType; }

        static void SetMember(object target, MemberInfo m, object value)
        {
            if (m is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)m).SetValue(target, value);
        }

        static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(bool)) return value == "true";
            if (type == typeof(Vector3))
            {
                // "x y z" or "x,y,z" (quoted)
                string[] v = value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                return new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
