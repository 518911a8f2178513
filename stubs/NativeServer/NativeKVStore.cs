// Stand-in for the native Reflector server library: the key-value store that holds the app's settings.
// Plain and secure values are kept apart, each in its own file in the data folder the wrapper chose.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Settings store of the stand-in server, persisted so that a value survives a new server.
/// </summary>
internal sealed class NativeKVStore
{
    private readonly object sync = new object();

    private readonly string folder;

    private readonly Dictionary<string, string> plain;

    private readonly Dictionary<string, string> secure;

    private bool isDirty;

    internal NativeKVStore(string folder)
    {
        this.folder = folder;
        this.plain = Load(this.PathFor(false));
        this.secure = Load(this.PathFor(true));
    }

    internal string Folder => this.folder;

    internal string Get(string key, bool useSecure)
    {
        lock (this.sync)
        {
            string value;
            return this.Values(useSecure).TryGetValue(key, out value) ? value : null;
        }
    }

    /// <summary>
    /// A plain value kept as lines (one item a line): its items, none when it is not set.
    /// </summary>
    internal List<string> GetLines(string key)
    {
        return new List<string>((this.Get(key, false) ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
    }

    internal List<KeyValuePair<string, string>> Entries(bool useSecure)
    {
        lock (this.sync)
        {
            return new List<KeyValuePair<string, string>>(this.Values(useSecure));
        }
    }

    internal void Store(string key, string value, bool useSecure, bool deferPersist)
    {
        lock (this.sync)
        {
            this.Values(useSecure)[key] = value ?? "";
            this.isDirty = true;
            if (deferPersist == false)
            {
                this.Persist();
            }
        }
    }

    internal void Clear(string key, bool useSecure)
    {
        lock (this.sync)
        {
            if (this.Values(useSecure).Remove(key))
            {
                this.isDirty = true;
                this.Persist();
            }
        }
    }

    /// <summary>
    /// Writes both stores if anything changed since the last write.
    /// </summary>
    internal void Persist()
    {
        lock (this.sync)
        {
            if (this.isDirty == false || string.IsNullOrEmpty(this.folder))
            {
                return;
            }

            Directory.CreateDirectory(this.folder);
            Save(this.PathFor(false), this.plain);
            Save(this.PathFor(true), this.secure);
            this.isDirty = false;
        }
    }

    private Dictionary<string, string> Values(bool useSecure)
    {
        return useSecure ? this.secure : this.plain;
    }

    private string PathFor(bool useSecure)
    {
        return string.IsNullOrEmpty(this.folder) ? null : Path.Combine(this.folder, useSecure ? "SecureSettings.kv" : "Settings.kv");
    }

    // One entry a line: base64 key, a tab, base64 value.
    private static Dictionary<string, string> Load(string path)
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        if (path == null || File.Exists(path) == false)
        {
            return values;
        }

        foreach (string line in File.ReadAllLines(path))
        {
            string[] parts = line.Split('\t');
            if (parts.Length == 2)
            {
                values[Decode(parts[0])] = Decode(parts[1]);
            }
        }

        return values;
    }

    private static void Save(string path, Dictionary<string, string> values)
    {
        List<string> lines = new List<string>();
        foreach (KeyValuePair<string, string> entry in values)
        {
            lines.Add(Encode(entry.Key) + "\t" + Encode(entry.Value));
        }

        string temporaryPath = path + ".tmp";
        File.WriteAllLines(temporaryPath, lines);
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        File.Move(temporaryPath, path);
    }

    private static string Encode(string value)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
    }

    private static string Decode(string value)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(value));
    }
}
