// Stand-in for NGUI's Localization (not NGUI): the texts of the game by key, in the chosen language, read from the
// text asset Resources "Localization" as CSV: a first line "KEY,<language>,<language>...", then one line a key,
// "key,text,text...". Fields may be quoted ("a, b" keeps its comma; "" inside quotes is one quote), and \n in a
// text is a line break. The language picks the column; the first language column is the default.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static string[] s_languages;
    static Dictionary<string, string[]> s_texts;
    static string s_language;
    static int s_column;

    // the language in use; one the file has no column for reads the first column
    public static string language
    {
        get { return s_language; }
        set
        {
            s_language = value;
            SelectColumn();
        }
    }

    // Reads the texts (again) and then uses the language `value` when the file has it, else the language set
    // before; false when there is no text asset "Localization".
    public static bool LoadDictionary(string value)
    {
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset == null) return false;
        Parse(asset.text);
        if (IndexOf(value) >= 0) s_language = value;
        SelectColumn();
        return true;
    }

    // the text of key in the language in use; the first language's text when that one is empty; the key itself when
    // there is no text for it
    public static string Get(string key)
    {
        if (key == null) return null;
        if (s_texts == null && !LoadDictionary(s_language)) s_texts = new Dictionary<string, string[]>();
        string[] texts;
        if (s_texts == null || !s_texts.TryGetValue(key, out texts)) return key;
        if (s_column < texts.Length && texts[s_column].Length > 0) return texts[s_column];
        if (texts.Length > 0 && texts[0].Length > 0) return texts[0];
        return key;
    }

    static int IndexOf(string name)
    {
        if (s_languages == null || name == null) return -1;
        return System.Array.IndexOf(s_languages, name);
    }

    static void SelectColumn() { s_column = Mathf.Max(0, IndexOf(s_language)); }

    static void Parse(string text)
    {
        s_languages = new string[0];
        s_texts = new Dictionary<string, string[]>();
        List<List<string>> rows = ReadCsv(text);
        if (rows.Count == 0) return;
        List<string> header = rows[0];
        s_languages = header.GetRange(1, header.Count - 1).ToArray();
        for (int i = 1; i < rows.Count; ++i)
        {
            List<string> row = rows[i];
            if (row.Count == 0 || row[0].Length == 0) continue;
            string[] texts = new string[s_languages.Length];
            for (int c = 0; c < texts.Length; ++c) texts[c] = c + 1 < row.Count ? row[c + 1].Replace("\\n", "\n") : string.Empty;
            s_texts[row[0]] = texts;
        }
    }

    // rows of fields; a quoted field may hold commas, line breaks and doubled quotes
    static List<List<string>> ReadCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        bool rowHasData = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char ch = text[i];
            if (quoted)
            {
                if (ch != '"') field.Append(ch);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); ++i; }
                else quoted = false;
                continue;
            }
            if (ch == '"') { quoted = true; rowHasData = true; }
            else if (ch == ',') { row.Add(field.ToString()); field.Clear(); rowHasData = true; }
            else if (ch == '\n' || ch == '\r')
            {
                if (rowHasData || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                row = new List<string>();
                field.Clear();
                rowHasData = false;
            }
            else if (ch != '\uFEFF') { field.Append(ch); rowHasData = true; }
        }
        if (rowHasData || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
        return rows;
    }
}
