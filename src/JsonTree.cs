/*
 * Stores data as a dictionary tree whose values are nested trees, lists or plain values, addressed
 * by dot-separated paths. Reads go through Find, which walks this tree and falls back to a tree's
 * prototype whenever the lookup at that level yields null; ToNumber, ToInt or ToText then convert
 * the raw object. Writes go through SetObject, which creates missing intermediate trees and never
 * touches the prototype. A hand-written parser and writer round-trip the same value shapes (int,
 * long, double, bool, string, List<object>, JsonTree), and AllocateJsonTree and FreeJsonTree pool
 * whole instances.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// 树状数据：对象为JsonTree，数组为List，其余为原值。
/// 路径用"."分隔，数字段为数组下标（如 rewards.0）。
/// 本树没有的路径到原型(prototype)中读取；写入只写本树。
/// </summary>
public class JsonTree : Dictionary<string, object>
{
    /// <summary>
    /// 共享的空参数，不要写入
    /// </summary>
    public static readonly JsonTree Empty = new JsonTree();

    /// <summary>
    /// This is the format SetTime writes. GetTime reads with DateTime.TryParse, so other
    /// invariant-culture layouts are accepted too.
    /// </summary>
    const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";
    /// <summary>
    /// Numeric times count seconds from this UTC origin and are converted to local time when read.
    /// </summary>
    static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// A plain static Stack shared by every caller; trees popped from it come back empty and
    /// without a prototype.
    /// </summary>
    static Stack<JsonTree> s_pool = new Stack<JsonTree>();

    /// <summary>
    /// The fallback tree for reads. It can have its own prototype, forming a chain that Find
    /// follows until it gets a non-null value.
    /// </summary>
    JsonTree m_prototype;

    public JsonTree prototype
    {
        get
        {
            return m_prototype;
        }
        set
        {
            m_prototype = value;
        }
    }

    /////////////////////////static function////////////////////////

    /// <summary>
    /// 由 key, value, key, value ... 创建
    /// </summary>
    public static JsonTree Create(params object[] keyValuePairs)
    {
        JsonTree tree = new JsonTree();
        // A trailing key without a value is ignored. Keys go through SetObject, so Create("hp",
        // 10, "x.y", 1) gives {hp:10, x:{y:1}}.
        for (int i = 0; i + 1 < keyValuePairs.Length; i += 2)
        {
            tree.SetObject(keyValuePairs[i].ToString(), keyValuePairs[i + 1]);
        }
        return tree;
    }

    /// <summary>
    /// 从池中分配
    /// </summary>
    public static JsonTree AllocateJsonTree()
    {
        // Pooled trees were emptied by FreeJsonTree, so callers get an empty tree either way.
        if (s_pool.Count > 0)
        {
            return s_pool.Pop();
        }
        return new JsonTree();
    }

    /// <summary>
    /// 回收到池中，清空内容和原型
    /// </summary>
    public static void FreeJsonTree(JsonTree tree)
    {
        if (tree == null)
            return;
        // Only the top-level entries are dropped, and nested trees are not returned to the pool. A
        // freed tree must not be used again, because the next allocation hands out the same
        // object.
        tree.Clear();
        tree.m_prototype = null;
        s_pool.Push(tree);
    }

    /// <summary>
    /// "1.2.3" => [1, 2, 3]
    /// </summary>
    public static List<int> ToIntArray(string s, char sep)
    {
        List<int> ret = new List<int>();
        if (string.IsNullOrEmpty(s))
            return ret;
        foreach (string part in s.Split(sep))
        {
            int value;
            // Parts that fail to parse add 0 instead of being skipped, so "1.x.3" gives [1, 0, 3]
            // and the result length matches the number of parts.
            int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            ret.Add(value);
        }
        return ret;
    }

    /// <summary>
    /// [id, count, id, count ...] => ID_Count列表
    /// </summary>
    public static List<ID_Count> ToID_CountArray(List<string> list)
    {
        List<ID_Count> ret = new List<ID_Count>();
        if (list == null)
            return ret;
        // A trailing ID without a count is dropped, and unparsable counts become 0, so
        // ["a","2","b"] gives the single entry a×2.
        for (int i = 0; i + 1 < list.Count; i += 2)
        {
            ret.Add(new ID_Count(list[i], ToInt(list[i + 1], 0)));
        }
        return ret;
    }

    /// <summary>
    /// {id: count ...} => ID_Count列表
    /// </summary>
    public static List<ID_Count> ToID_CountArray(JsonTree tree)
    {
        List<ID_Count> ret = new List<ID_Count>();
        if (tree == null)
            return ret;
        // Only this tree's own keys are listed, and prototype entries are excluded. Values pass
        // through ToInt, so 2.9 becomes 2 and non-numbers become 0.
        foreach (KeyValuePair<string, object> kv in tree)
        {
            ret.Add(new ID_Count(kv.Key, ToInt(kv.Value, 0)));
        }
        return ret;
    }

    public List<ID_Count> ToID_CountArray()
    {
        return ToID_CountArray(this);
    }

    /////////////////////////path////////////////////////

    /// <summary>
    /// 按路径取值，本树没有时到原型中取
    /// </summary>
    object Find(string path)
    {
        // "a.b.0" splits into ["a","b","0"]; an empty path becomes [""] and looks up the empty
        // key.
        return Find(path.Split('.'), 0);
    }

    object Find(string[] keys, int index)
    {
        object value;
        // When the key is missing, holds null, or the rest of the path resolves to null, the
        // prototype is searched from this same index, so a partial match here does not block a
        // full match there.
        if (TryGetValue(keys[index], out value))
        {
            value = FindIn(value, keys, index + 1);
        }
        if (value == null && m_prototype != null)
        {
            value = m_prototype.Find(keys, index);
        }
        return value;
    }

    /// <summary>
    /// 在子树或数组中取剩下的路径
    /// </summary>
    static object FindIn(object value, string[] keys, int index)
    {
        // When the path is used up, the current node is returned, whether it is a tree, a list or
        // a plain value.
        if (value == null || index >= keys.Length)
            return value;
        JsonTree tree = value as JsonTree;
        if (tree != null)
            return tree.Find(keys, index);
        IList list = value as IList;
        int i;
        // Numeric segments index into lists. NumberStyles.None rejects signs, so negative or
        // too-large indexes give null instead of throwing, as does a plain value with path still
        // left over.
        if (list != null && int.TryParse(keys[index], NumberStyles.None, CultureInfo.InvariantCulture, out i) && i < list.Count)
            return FindIn(list[i], keys, index + 1);
        return null;
    }

    /// <summary>
    /// Unlike Find, GetChild looks only at this node and ignores prototypes; it serves the write
    /// and remove paths.
    /// </summary>
    static object GetChild(object node, string key)
    {
        JsonTree tree = node as JsonTree;
        if (tree != null)
        {
            object value;
            tree.TryGetValue(key, out value);
            return value;
        }
        IList list = node as IList;
        int i;
        if (list != null && int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out i) && i < list.Count)
            return list[i];
        return null;
    }

    static void SetChild(object node, string key, object value)
    {
        JsonTree tree = node as JsonTree;
        if (tree != null)
        {
            tree[key] = value;
            return;
        }
        IList list = node as IList;
        int i;
        // A list write only replaces an existing element. An index at or past Count, or a node
        // that is neither tree nor list, is ignored.
        if (list != null && int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out i) && i < list.Count)
            list[i] = value;
    }

    /////////////////////////getter////////////////////////

    public object GetObject(string path)
    {
        return Find(path);
    }

    public string GetString(string path)
    {
        return GetString(path, string.Empty);
    }

    public string GetString(string path, string def)
    {
        object value = Find(path);
        if (value == null)
            return def;
        // The default is used only for a missing or null value. Anything else is rendered by
        // ToText, so a number gives its invariant text and a subtree gives its JSON.
        return ToText(value);
    }

    public int GetInt(string path)
    {
        return GetInt(path, 0);
    }

    public int GetInt(string path, int def)
    {
        // A float 3.7 truncates to 3, the string "4" parses to 4, and true gives 1; anything
        // non-numeric returns def.
        return ToInt(Find(path), def);
    }

    public float GetFloat(string path)
    {
        return GetFloat(path, 0f);
    }

    public float GetFloat(string path, float def)
    {
        double value;
        if (ToNumber(Find(path), out value))
            return (float)value;
        return def;
    }

    public bool GetBool(string path)
    {
        return GetBool(path, false);
    }

    public bool GetBool(string path, bool def)
    {
        object value = Find(path);
        // The checks run in order: a real bool is used directly, then "true"/"false" text in any
        // case, then any number with non-zero meaning true. So "0" gives false and "abc" gives
        // def.
        if (value is bool)
            return (bool)value;
        bool b;
        if (value is string && bool.TryParse((string)value, out b))
            return b;
        double d;
        if (ToNumber(value, out d))
            return d != 0;
        return def;
    }

    /// <summary>
    /// 时间为本地时间字符串"yyyy-MM-dd HH:mm:ss"，也可为unix秒数(UTC)
    /// </summary>
    public DateTime GetTime(string path)
    {
        return GetTime(path, DateTime.MinValue);
    }

    public DateTime GetTime(string path, DateTime def)
    {
        object value = Find(path);
        string s = value as string;
        if (s != null)
        {
            DateTime time;
            // Text without an offset comes back with Kind Unspecified, and no zone conversion is
            // applied.
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return time;
            return def;
        }
        double seconds;
        // Bools are excluded even though ToNumber accepts them, so true never becomes one second
        // past the epoch. A value of 86400 means one day after the epoch, shown in local time.
        if (!(value is bool) && ToNumber(value, out seconds))
            return UNIX_EPOCH.AddSeconds(seconds).ToLocalTime();
        return def;
    }

    /// <summary>
    /// 枚举：枚举名（不分大小写）或数值
    /// </summary>
    public T GetEnum<T>(string path)
    {
        object value = Find(path);
        string s = value as string;
        if (s != null)
        {
            object result;
            // Names match case-insensitively. Enum.TryParse also accepts numeric text such as "2"
            // and comma-separated flag names, and unmatched text falls back to default(T).
            if (Enum.TryParse(typeof(T), s, true, out result))
                return (T)result;
            return default(T);
        }
        double d;
        // Numbers are truncated toward zero first, so 2.7 selects value 2, and the result need not
        // be a defined member.
        if (ToNumber(value, out d))
            return (T)Enum.ToObject(typeof(T), (long)d);
        return default(T);
    }

    public JsonTree GetSubJsonTree(string path)
    {
        return Find(path) as JsonTree;
    }

    /// <summary>
    /// 取值的json文本，没有时为空串
    /// </summary>
    public string GetJson(string path)
    {
        object value = Find(path);
        if (value == null)
            return string.Empty;
        // Unlike GetString, a plain string comes back quoted and escaped as a JSON string literal.
        return ToJson(value);
    }

    public GameObject GetGameObject(string path)
    {
        return Find(path) as GameObject;
    }

    public CsCallbackFunc GetEventCallback(string path)
    {
        return Find(path) as CsCallbackFunc;
    }

    public List<string> GetStringList(string path)
    {
        List<string> ret = new List<string>();
        IList list = Find(path) as IList;
        if (list != null)
        {
            foreach (object item in list)
            {
                ret.Add(ToText(item));
            }
        }
        return ret;
    }

    public List<int> GetIntList(string path)
    {
        List<int> ret = new List<int>();
        IList list = Find(path) as IList;
        if (list != null)
        {
            foreach (object item in list)
            {
                // Each element is converted on its own. Non-numeric elements become 0 instead of
                // being dropped, so positions stay aligned with the source list.
                ret.Add(ToInt(item, 0));
            }
        }
        return ret;
    }

    public List<float> GetFloatList(string path)
    {
        List<float> ret = new List<float>();
        IList list = Find(path) as IList;
        if (list != null)
        {
            foreach (object item in list)
            {
                double value;
                // The return value is ignored. ToNumber sets the value to 0 before trying, so a
                // failed conversion adds 0.
                ToNumber(item, out value);
                ret.Add((float)value);
            }
        }
        return ret;
    }

    public List<JsonTree> GetSubJsonTreeList(string path)
    {
        List<JsonTree> ret = new List<JsonTree>();
        IList list = Find(path) as IList;
        if (list != null)
        {
            foreach (object item in list)
            {
                // Non-tree elements are dropped, so an index in the result may not match the same
                // index in the source list.
                JsonTree tree = item as JsonTree;
                if (tree != null)
                    ret.Add(tree);
            }
        }
        return ret;
    }

    public List<string> GetKeys()
    {
        // Returns this tree's keys only, not the prototype's. The copy can be iterated while the
        // tree is being modified.
        return new List<string>(Keys);
    }

    public bool IsSubJsonTree(string path)
    {
        return Find(path) is JsonTree;
    }

    public bool IsEmpty()
    {
        // Counts only own entries, so a tree whose data all lives in its prototype reports empty.
        return Count == 0;
    }

    /////////////////////////setter////////////////////////

    /// <summary>
    /// 按路径写入本树，中间节点不存在时创建
    /// </summary>
    public void SetObject(string path, object value)
    {
        string[] keys = path.Split('.');
        object node = this;
        // Each intermediate segment must already be a tree or list; a missing key or plain value
        // is replaced by a new tree, so SetObject("x.y", 2) on {x:5} gives {x:{y:2}}. The
        // prototype is never consulted, so a fresh "x" here hides the prototype's whole "x"
        // subtree. Under a list with an out-of-range index the new tree is not attached, and
        // nothing is written.
        for (int i = 0; i < keys.Length - 1; ++i)
        {
            object child = GetChild(node, keys[i]);
            if (!(child is JsonTree) && !(child is IList))
            {
                child = new JsonTree();
                SetChild(node, keys[i], child);
            }
            node = child;
        }
        SetChild(node, keys[keys.Length - 1], value);
    }

    public void SetString(string path, string value)
    {
        SetObject(path, value);
    }

    public void SetInt(string path, int value)
    {
        SetObject(path, value);
    }

    public void SetFloat(string path, float value)
    {
        SetObject(path, value);
    }

    public void SetBool(string path, bool value)
    {
        SetObject(path, value);
    }

    public void SetSubJsonTree(string path, JsonTree value)
    {
        SetObject(path, value);
    }

    public void SetEventCallback(string path, CsCallbackFunc func)
    {
        SetObject(path, func);
    }

    /// <summary>
    /// 按路径删除本树中的值（如 "friend.requests.10002"），不查原型；不存在时返回false
    /// </summary>
    public new bool Remove(string path)
    {
        string[] keys = path.Split('.');
        object node = this;
        // Walks own children only. A missing segment makes node null, ends the loop and leads to
        // false.
        for (int i = 0; i < keys.Length - 1 && node != null; ++i)
        {
            node = GetChild(node, keys[i]);
        }
        JsonTree tree = node as JsonTree;
        // The cast calls the base Dictionary.Remove that this method hides. A final segment under
        // a list is not removed and gives false.
        return tree != null && ((Dictionary<string, object>)tree).Remove(keys[keys.Length - 1]);
    }

    public void SetTime(string path, DateTime time)
    {
        // UTC times are shifted to local first, while Local and Unspecified times are written as
        // they are, and the stored text carries no zone marker.
        if (time.Kind == DateTimeKind.Utc)
            time = time.ToLocalTime();
        SetObject(path, time.ToString(TIME_FORMAT, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// 解析json对象到本树（先清空），文本错误时返回false
    /// </summary>
    public bool SetJsonString(string json)
    {
        object value;
        // A valid array or scalar also counts as failure. On any failure this tree is emptied
        // rather than keeping its old content.
        if (!Parse(json, out value) || !(value is JsonTree))
        {
            Clear();
            return false;
        }
        // Parse built a separate tree, so Replace moves its top-level entries in and this tree
        // keeps its own prototype.
        Replace((JsonTree)value);
        return true;
    }

    /// <summary>
    /// 解析json文本，存到路径上
    /// </summary>
    public bool SetJsonString(string path, string json)
    {
        object value;
        // Unlike the one-argument overload, this accepts any JSON value, including arrays and
        // scalars, and nothing is written on failure.
        if (!Parse(json, out value))
            return false;
        SetObject(path, value);
        return true;
    }

    /// <summary>
    /// 本树换成src的内容（原型不变）
    /// </summary>
    public void Replace(JsonTree src)
    {
        // Replacing a tree with itself would clear the source before copying. The copy is shallow,
        // so nested trees and lists are shared with src.
        if (src == this)
            return;
        Clear();
        if (src == null)
            return;
        foreach (KeyValuePair<string, object> kv in src)
        {
            this[kv.Key] = kv.Value;
        }
    }

    /////////////////////////numeric////////////////////////

    public void AddInt(string path, int value)
    {
        // GetInt reads through the prototype, so the sum lands in this tree and the prototype
        // value stays unchanged. A float value is truncated before adding.
        SetInt(path, GetInt(path) + value);
    }

    public void AddFloat(string path, float value)
    {
        SetFloat(path, GetFloat(path) + value);
    }

    /// <summary>
    /// 对other中每个数值: 本值(含原型) += other值
    /// </summary>
    public void AddNumberic(JsonTree other)
    {
        if (other == null)
            return;
        foreach (KeyValuePair<string, object> kv in other)
        {
            // Non-numeric entries in other, including numeric strings, are skipped. A missing
            // value starts at 0, an existing non-number here is left alone, and int hp=10 plus 2.5
            // gives float 12.5.
            if (!IsNumber(kv.Value))
                continue;
            object value = Find(kv.Key);
            if (value == null)
                value = 0;
            if (IsNumber(value))
                SetObject(kv.Key, Compute(value, kv.Value, false));
        }
    }

    /// <summary>
    /// 对ratio中每个数值: 本值(含原型) *= (1 + ratio值)
    /// </summary>
    public void AddByPercent(JsonTree ratio)
    {
        if (ratio == null)
            return;
        foreach (KeyValuePair<string, object> kv in ratio)
        {
            object value = Find(kv.Key);
            double v, r;
            // Results are always stored as float, even for integer inputs, and missing values are
            // skipped. So atk=100 with ratio 0.2 becomes 120f.
            if (IsNumber(kv.Value) && IsNumber(value) && ToNumber(value, out v) && ToNumber(kv.Value, out r))
                SetObject(kv.Key, (float)(v * (1 + r)));
        }
    }

    /// <summary>
    /// 对m中每个数值: 本值(含原型) *= m值，本树没有的不计
    /// </summary>
    public void mulNumberic(JsonTree m)
    {
        if (m == null)
            return;
        foreach (KeyValuePair<string, object> kv in m)
        {
            object value = Find(kv.Key);
            // Two ints stay integral (3*4 gives int 12), while any float operand gives a float. A
            // value missing here is skipped rather than treated as 0.
            if (IsNumber(kv.Value) && IsNumber(value))
                SetObject(kv.Key, Compute(value, kv.Value, true));
        }
    }

    /// <summary>
    /// 本树每个数值 += value
    /// </summary>
    public void EachAddNumber(float value)
    {
        // Keys are copied first because assigning through the indexer while enumerating Keys would
        // throw. Since value is a float, every updated entry becomes float: int 5 plus 1 gives 6f.
        // Nested trees and prototype values are untouched.
        foreach (string key in new List<string>(Keys))
        {
            object v = this[key];
            if (IsNumber(v))
                this[key] = Compute(v, value, false);
        }
    }

    static bool IsNumber(object value)
    {
        // GetTypeCode of an enum returns its underlying integral code, hence the Enum check. Null
        // gives Empty and strings fall outside the cases, so numeric text does not count.
        switch (Convert.GetTypeCode(value))
        {
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                return !(value is Enum);
        }
        return false;
    }

    static bool IsInteger(object value)
    {
        TypeCode code = Convert.GetTypeCode(value);
        // Here an integer means any integral type, signed or unsigned, but not float, double or
        // decimal.
        return IsNumber(value) && code != TypeCode.Single && code != TypeCode.Double && code != TypeCode.Decimal;
    }

    /// <summary>
    /// 两个整数的结果仍为整数，否则为float
    /// </summary>
    static object Compute(object a, object b, bool multiply)
    {
        // Integral operands are combined as long, and a result that fits in int comes back as int,
        // otherwise as long. So 2000000000 + 2000000000 gives the long 4000000000.
        if (IsInteger(a) && IsInteger(b))
        {
            long x = Convert.ToInt64(a);
            long y = Convert.ToInt64(b);
            long l = multiply ? x * y : x + y;
            if (l >= int.MinValue && l <= int.MaxValue)
                return (int)l;
            return l;
        }
        double dx, dy;
        ToNumber(a, out dx);
        ToNumber(b, out dy);
        // Mixed or fractional operands go through double and are then narrowed to float, so
        // precision beyond float is lost.
        return (float)(multiply ? dx * dy : dx + dy);
    }

    /////////////////////////convert////////////////////////

    /// <summary>
    /// 数值、数字字符串、bool 转为 double
    /// </summary>
    static bool ToNumber(object value, out double d)
    {
        d = 0;
        switch (Convert.GetTypeCode(value))
        {
            case TypeCode.Boolean:
                // Bools count as 1 and 0 for the getters, even though IsNumber rejects them.
                d = (bool)value ? 1 : 0;
                return true;
            case TypeCode.String:
                // Strings parse with NumberStyles.Float under invariant culture, so "1e3" gives
                // 1000 and "1,5" fails.
                return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
        }
        return false;
    }

    static int ToInt(object value, int def)
    {
        if (value is int)
            return (int)value;
        // 超出 int 的整数按位截取，如 uint 的种子读回后 (uint) 还原
        if (value is long)
            return unchecked((int)(long)value);
        double d;
        // The cast truncates toward zero, so -2.9 becomes -2.
        if (ToNumber(value, out d))
            return (int)d;
        return def;
    }

    /// <summary>
    /// 值的文本：数字为invariant格式，bool为true/false，树与数组为json
    /// </summary>
    static string ToText(object value)
    {
        if (value == null)
            return string.Empty;
        // Strings come back unquoted, trees and lists become JSON, and formattable values use
        // invariant culture, so 1.5f gives "1.5" under any locale.
        string s = value as string;
        if (s != null)
            return s;
        if (value is bool)
            return (bool)value ? "true" : "false";
        if (value is JsonTree || value is IList)
            return ToJson(value);
        IFormattable f = value as IFormattable;
        if (f != null)
            return f.ToString(null, CultureInfo.InvariantCulture);
        return value.ToString();
    }

    /////////////////////////json////////////////////////

    public override string ToString()
    {
        return ToJson(this);
    }

    static string ToJson(object value)
    {
        // The builder is borrowed from the shared pool and returned once the text has been copied
        // out.
        StringBuilder sb = JsonTreeEx.AllocateSB();
        WriteJson(sb, value);
        string json = sb.ToString();
        JsonTreeEx.FreeSB(sb);
        return json;
    }

    static void WriteJson(StringBuilder sb, object value)
    {
        if (value == null)
        {
            sb.Append("null");
            return;
        }
        JsonTree tree = value as JsonTree;
        if (tree != null)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, object> kv in tree)
            {
                if (!first)
                    sb.Append(',');
                first = false;
                WriteString(sb, kv.Key);
                sb.Append(':');
                WriteJson(sb, kv.Value);
            }
            sb.Append('}');
            return;
        }
        string s = value as string;
        if (s != null)
        {
            WriteString(sb, s);
            return;
        }
        IList list = value as IList;
        if (list != null)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; ++i)
            {
                if (i > 0)
                    sb.Append(',');
                WriteJson(sb, list[i]);
            }
            sb.Append(']');
            return;
        }
        if (value is bool)
        {
            sb.Append((bool)value ? "true" : "false");
            return;
        }
        if (IsNumber(value))
        {
            string text = ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            // Integral and decimal values are written as they are. Float and double continue below
            // to handle NaN, infinity and whole values.
            if (IsInteger(value) || value is decimal)
            {
                sb.Append(text);
                return;
            }
            double d = Convert.ToDouble(value);
            // JSON has no NaN or infinity, so they are written as null and read back as missing.
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                sb.Append("null");
                return;
            }
            sb.Append(text);
            // 整数值的小数仍写成小数，重新解析时类型不变
            if (text.IndexOf('.') < 0 && text.IndexOf('E') < 0)
                sb.Append(".0");
            return;
        }
        // Any other type, such as a GameObject or a callback, is written as its quoted ToString
        // text and cannot be read back as the original object.
        WriteString(sb, value.ToString());
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        for (int i = 0; i < s.Length; ++i)
        {
            char c = s[i];
            switch (c)
            {
                case '"':
                    sb.Append("\\\"");
                    break;
                case '\\':
                    sb.Append("\\\\");
                    break;
                case '\b':
                    sb.Append("\\b");
                    break;
                case '\f':
                    sb.Append("\\f");
                    break;
                case '\n':
                    sb.Append("\\n");
                    break;
                case '\r':
                    sb.Append("\\r");
                    break;
                case '\t':
                    sb.Append("\\t");
                    break;
                default:
                    if (c < ' ')
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else
                        sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    /// <summary>
    /// 解析json文本：对象为JsonTree，数组为List&lt;object&gt;，整数为int（超出为long），小数为double
    /// </summary>
    static bool Parse(string json, out object value)
    {
        value = null;
        if (json == null)
            return false;
        int pos = 0;
        if (!ParseValue(json, ref pos, out value))
            return false;
        SkipSpace(json, ref pos);
        // Trailing non-space text fails the whole parse, so "{}x" is rejected even though it
        // begins with a valid object.
        return pos == json.Length;
    }

    static void SkipSpace(string s, ref int pos)
    {
        while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            ++pos;
    }

    /// <summary>
    /// 跳过空白后读到字符c
    /// </summary>
    static bool Expect(string s, ref int pos, char c)
    {
        SkipSpace(s, ref pos);
        if (pos < s.Length && s[pos] == c)
        {
            ++pos;
            return true;
        }
        return false;
    }

    static bool ParseWord(string s, ref int pos, string word)
    {
        // Literals are matched by prefix. "truex" consumes "true", and the leftover x makes a
        // later step fail.
        if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
            return false;
        pos += word.Length;
        return true;
    }

    static bool ParseValue(string s, ref int pos, out object value)
    {
        value = null;
        SkipSpace(s, ref pos);
        if (pos >= s.Length)
            return false;
        char c = s[pos];
        if (c == '{')
            return ParseObject(s, ref pos, out value);
        if (c == '[')
            return ParseArray(s, ref pos, out value);
        if (c == '"')
        {
            string str;
            bool ok = ParseString(s, ref pos, out str);
            value = str;
            return ok;
        }
        if (ParseWord(s, ref pos, "true"))
        {
            value = true;
            return true;
        }
        if (ParseWord(s, ref pos, "false"))
        {
            value = false;
            return true;
        }
        // null yields a null value, which objects store under its key. Find treats a stored null
        // like a missing key and falls back to the prototype.
        if (ParseWord(s, ref pos, "null"))
            return true;
        return ParseNumber(s, ref pos, out value);
    }

    static bool ParseObject(string s, ref int pos, out object value)
    {
        JsonTree tree = new JsonTree();
        value = tree;
        ++pos;
        // The closing brace is checked only once, right after the opening one. A trailing comma as
        // in {"a":1,} fails because every comma must be followed by a string key.
        if (Expect(s, ref pos, '}'))
            return true;
        do
        {
            string key;
            object item;
            SkipSpace(s, ref pos);
            if (pos >= s.Length || s[pos] != '"' || !ParseString(s, ref pos, out key))
                return false;
            if (!Expect(s, ref pos, ':') || !ParseValue(s, ref pos, out item))
                return false;
            // A duplicate key keeps the last value.
            tree[key] = item;
        }
        while (Expect(s, ref pos, ','));
        return Expect(s, ref pos, '}');
    }

    static bool ParseArray(string s, ref int pos, out object value)
    {
        List<object> list = new List<object>();
        value = list;
        ++pos;
        // An empty array is accepted here, and "[1,]" fails because ParseValue cannot read a value
        // at the closing bracket.
        if (Expect(s, ref pos, ']'))
            return true;
        do
        {
            object item;
            if (!ParseValue(s, ref pos, out item))
                return false;
            list.Add(item);
        }
        while (Expect(s, ref pos, ','));
        return Expect(s, ref pos, ']');
    }

    static bool ParseString(string s, ref int pos, out string value)
    {
        value = null;
        ++pos;
        StringBuilder sb = JsonTreeEx.AllocateSB();
        bool ok = false;
        while (pos < s.Length)
        {
            // Raw characters, including unescaped control characters, are copied unchanged. Only a
            // closing quote sets ok, so an unterminated string fails.
            char c = s[pos++];
            if (c == '"')
            {
                ok = true;
                break;
            }
            if (c != '\\')
                sb.Append(c);
            else if (!ParseEscape(s, ref pos, sb))
                break;
        }
        if (ok)
            value = sb.ToString();
        // The pooled builder is returned on every path, including failures.
        JsonTreeEx.FreeSB(sb);
        return ok;
    }

    static bool ParseEscape(string s, ref int pos, StringBuilder sb)
    {
        if (pos >= s.Length)
            return false;
        char c = s[pos++];
        switch (c)
        {
            case '"':
            case '\\':
            case '/':
                sb.Append(c);
                return true;
            case 'b':
                sb.Append('\b');
                return true;
            case 'f':
                sb.Append('\f');
                return true;
            case 'n':
                sb.Append('\n');
                return true;
            case 'r':
                sb.Append('\r');
                return true;
            case 't':
                sb.Append('\t');
                return true;
            case 'u':
                int code;
                // Exactly four hex digits are required, and each escape yields one UTF-16 unit, so
                // a surrogate pair written as two escapes comes back as the two halves of the
                // pair.
                if (pos + 4 > s.Length
                    || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                    return false;
                sb.Append((char)code);
                pos += 4;
                return true;
        }
        return false;
    }

    static bool ParseNumber(string s, ref int pos, out object value)
    {
        value = null;
        int start = pos;
        bool isFloat = false;
        while (pos < s.Length)
        {
            char c = s[pos];
            // The scan gathers digits, signs, dots and exponent letters in any order and leaves
            // validation to TryParse, so "1-2" is collected whole and then rejected. Any dot or
            // exponent makes the value a double, so 5.0 parses as double, not int.
            if (c == '.' || c == 'e' || c == 'E')
                isFloat = true;
            else if (c != '-' && c != '+' && (c < '0' || c > '9'))
                break;
            ++pos;
        }
        if (pos == start)
            return false;
        string text = s.Substring(start, pos - start);
        long l;
        // Integers too large for long, such as 20 digits, fail long.TryParse and fall through to
        // double.
        if (!isFloat && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
        {
            // Values that fit in int are stored as int and larger ones as long, matching what
            // Compute produces.
            if (l >= int.MinValue && l <= int.MaxValue)
                value = (int)l;
            else
                value = l;
            return true;
        }
        double d;
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            return false;
        value = d;
        return true;
    }

    /////////////////////////test////////////////////////

    public static void Test()
    {
        // Checks path reads through nested lists, prototype fallback without copying, a
        // serialise-parse round trip and rejection of a truncated object.
        JsonTree t = new JsonTree();
        GlobalManager.Assert(t.SetJsonString("{\"a\":{\"b\":[1,{\"c\":\"x\"}]},\"f\":1.5,\"s\":\"4\"}"));
        GlobalManager.Assert(t.GetString("a.b.1.c") == "x");
        GlobalManager.Assert(t.GetInt("a.b.0") == 1);
        // f is the double 1.5, so GetString renders "1.5" with invariant culture; s is a string
        // that GetInt parses to 4.
        GlobalManager.Assert(t.GetInt("s") == 4 && t.GetString("f") == "1.5");

        t.SetInt("x.y", 2);
        GlobalManager.Assert(t.GetSubJsonTree("x").GetInt("y") == 2);

        t.prototype = Create("p", 3);
        GlobalManager.Assert(t.GetInt("p") == 3 && !t.ContainsKey("p"));

        JsonTree copy = new JsonTree();
        // ToString writes only own entries, so "p" from the prototype is not carried into copy,
        // and both texts must match after the parse.
        GlobalManager.Assert(copy.SetJsonString(t.ToString()) && copy.ToString() == t.ToString());
        GlobalManager.Assert(!copy.SetJsonString("{\"a\":"));
    }
}
