// Stand-in for MelonLoader's preferences: categories of typed entries kept in UserData/MelonPreferences.cfg (TOML-like).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MelonLoader;

public static class MelonPreferences
{
    private static readonly List<MelonPreferences_Category> s_categories = new List<MelonPreferences_Category>();
    // Raw "key = value" text per section as last read from the file; null until first needed.
    private static Dictionary<string, Dictionary<string, string>> s_file;

    /// <summary>
    /// The file sits under the program's base directory in this stub, while MelonLoader keeps it in
    /// the UserData folder of the game directory.
    /// </summary>
    private static string FilePath => Path.Combine(AppContext.BaseDirectory, "UserData", "MelonPreferences.cfg");

    public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null)
    {
        foreach (MelonPreferences_Category c in s_categories)
            if (c.Identifier == identifier) return c;
        var cat = new MelonPreferences_Category(identifier);
        s_categories.Add(cat);
        return cat;
    }

    // Re-reads the file and pushes its values into the existing entries (raising their change events).
    public static void Load()
    {
        s_file = ReadFile();
        foreach (MelonPreferences_Category cat in s_categories)
            foreach (MelonPreferences_Entry e in cat.Entries)
                if (s_file.TryGetValue(cat.Identifier, out var sec) && sec.TryGetValue(e.Identifier, out string raw))
                    e.Read(raw);
    }

    internal static string FileValue(string category, string key)
    {
        s_file ??= ReadFile();
        return s_file.TryGetValue(category, out var sec) && sec.TryGetValue(key, out string raw) ? raw : null;
    }

    internal static void Save(bool printmsg)
    {
        // Re-read first so sections and keys that no code created (other mods) survive the rewrite.
        Dictionary<string, Dictionary<string, string>> data = ReadFile();
        var sb = new StringBuilder();
        foreach (MelonPreferences_Category cat in s_categories)
        {
            sb.Append('[').Append(cat.Identifier).Append("]\n");
            data.TryGetValue(cat.Identifier, out var old);
            foreach (MelonPreferences_Entry e in cat.Entries)
            {
                if (!string.IsNullOrEmpty(e.Description))
                    sb.Append("# ").Append(e.Description.Replace("\n", " ")).Append('\n');
                sb.Append(e.Identifier).Append(" = ").Append(e.Write()).Append('\n');
                old?.Remove(e.Identifier);
            }
            if (old != null)
                foreach (var kv in old) sb.Append(kv.Key).Append(" = ").Append(kv.Value).Append('\n');
            data.Remove(cat.Identifier);
            sb.Append('\n');
        }
        foreach (var sec in data)
        {
            sb.Append('[').Append(sec.Key).Append("]\n");
            foreach (var kv in sec.Value) sb.Append(kv.Key).Append(" = ").Append(kv.Value).Append('\n');
            sb.Append('\n');
        }
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, sb.ToString());
        s_file = null;
        if (printmsg) Console.Out.WriteLine("[MelonLoader] Preferences saved to " + FilePath);
    }

    private static Dictionary<string, Dictionary<string, string>> ReadFile()
    {
        var data = new Dictionary<string, Dictionary<string, string>>();
        if (!File.Exists(FilePath)) return data;
        Dictionary<string, string> sec = null;
        // Only section headers and single-line key = value pairs are read in this stub, while
        // MelonLoader parses the file as full TOML.
        foreach (string line in File.ReadAllLines(FilePath))
        {
            string t = line.Trim();
            if (t.Length == 0 || t[0] == '#') continue;
            if (t[0] == '[' && t[t.Length - 1] == ']')
            {
                string name = t.Substring(1, t.Length - 2).Trim();
                if (!data.TryGetValue(name, out sec)) data[name] = sec = new Dictionary<string, string>();
                continue;
            }
            int eq = t.IndexOf('=');
            if (sec != null && eq > 0) sec[t.Substring(0, eq).Trim()] = t.Substring(eq + 1).Trim();
        }
        return data;
    }

    internal static string Format(object v)
    {
        switch (v)
        {
            case string s:
                return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
            case bool b: return b ? "true" : "false";
            case float f: return f.ToString(CultureInfo.InvariantCulture);
            case null: return "\"\"";
            default: throw new NotSupportedException(v.GetType().Name);
        }
    }

    internal static bool TryParse(string raw, Type type, out object value)
    {
        value = null;
        if (type == typeof(string))
        {
            if (raw.Length == 0 || raw[0] != '"') return false;
            var sb = new StringBuilder();
            for (int i = 1; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '"')
                {
                    string rest = raw.Substring(i + 1).Trim();
                    if (rest.Length > 0 && rest[0] != '#') return false;
                    value = sb.ToString();
                    return true;
                }
                if (c == '\\' && i + 1 < raw.Length)
                {
                    c = raw[++i];
                    if (c == 'n') c = '\n';
                }
                sb.Append(c);
            }
            return false; // no closing quote
        }
        int hash = raw.IndexOf('#');
        if (hash >= 0) raw = raw.Substring(0, hash).Trim();
        if (type == typeof(bool) && bool.TryParse(raw, out bool b)) value = b;
        else if (type == typeof(float) && float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) value = f;
        return value != null;
    }
}

public class MelonPreferences_Category
{
    public string Identifier { get; }
    public List<MelonPreferences_Entry> Entries { get; } = new List<MelonPreferences_Entry>();

    internal MelonPreferences_Category(string identifier) { Identifier = identifier; }

    /// <summary>
    /// display_name is dropped here, while MelonLoader keeps it as the entry's DisplayName.
    /// </summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null)
    {
        foreach (MelonPreferences_Entry e in Entries)
            if (e.Identifier == identifier) return (MelonPreferences_Entry<T>)e;
        Type t = typeof(T);
        // Only string, float and bool entries are accepted in this stub; MelonLoader also handles
        // other TOML-serialisable types, such as int.
        if (t != typeof(string) && t != typeof(float) && t != typeof(bool))
            throw new NotSupportedException("Preference type " + t.Name);
        var entry = new MelonPreferences_Entry<T>(identifier, description, default_value);
        string raw = MelonPreferences.FileValue(Identifier, identifier);
        if (raw != null) entry.Read(raw);
        Entries.Add(entry);
        return entry;
    }

    // Writes the whole file (every category), as the real loader's save does.
    public void SaveToFile(bool printmsg = true) { MelonPreferences.Save(printmsg); }
}

public abstract class MelonPreferences_Entry
{
    public string Identifier { get; }
    public string Description { get; }
    public MelonEvent<object, object> OnEntryValueChangedUntyped { get; } = new MelonEvent<object, object>();

    protected MelonPreferences_Entry(string identifier, string description)
    {
        Identifier = identifier;
        Description = description;
    }

    internal abstract string Write();
    // Takes the value from the file's raw text; an unparsable value is ignored.
    internal abstract void Read(string raw);
}

public class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    private T _value;

    public T DefaultValue { get; }

    public T Value
    {
        get { return _value; }
        set
        {
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            T old = _value;
            _value = value;
            // Only the untyped change event is raised here; MelonLoader's entries also raise a
            // typed OnEntryValueChanged.
            OnEntryValueChangedUntyped.Invoke(old, value);
        }
    }

    internal MelonPreferences_Entry(string identifier, string description, T defaultValue) : base(identifier, description)
    {
        DefaultValue = defaultValue;
        _value = defaultValue;
    }

    internal override string Write() { return MelonPreferences.Format(_value); }

    internal override void Read(string raw)
    {
        if (MelonPreferences.TryParse(raw, typeof(T), out object v)) Value = (T)v;
    }
}

public class MelonEvent<T1, T2>
{
    private readonly List<Action<T1, T2>> _handlers = new List<Action<T1, T2>>();

    public void Subscribe(Action<T1, T2> handler) { _handlers.Add(handler); }

    internal void Invoke(T1 a, T2 b)
    {
        foreach (Action<T1, T2> h in _handlers.ToArray()) h(a, b);
    }
}
