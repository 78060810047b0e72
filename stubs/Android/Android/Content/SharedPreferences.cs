// Stand-in for android.content.SharedPreferences and android.preference.PreferenceManager. Each set of
// preferences is an XML file in the app's data folder (shared_prefs/NAME.xml, as on a phone), so a second
// start of the app finds what the first saved.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AndroidHost;

namespace Android.Content
{
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string file;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string file)
        {
            this.file = file;
            if (!System.IO.File.Exists(file)) return;
            // A malformed file makes XDocument.Load throw here, where Android logs the error and
            // starts with empty preferences.
            foreach (var el in XDocument.Load(file).Root.Elements())
            {
                string key = (string)el.Attribute("name");
                string v = (string)el.Attribute("value");
                values[key] = el.Name.LocalName switch
                {
                    "int" => int.Parse(v, CultureInfo.InvariantCulture),
                    "long" => long.Parse(v, CultureInfo.InvariantCulture),
                    "float" => float.Parse(v, CultureInfo.InvariantCulture),
                    "boolean" => bool.Parse(v),
                    _ => el.Value,
                };
            }
        }

        /// <summary>The preferences of that name in the current data folder (one instance per file).</summary>
        public static SharedPreferences Open(string name)
        {
            string path = Path.Combine(Phone.DataFolder, "shared_prefs", name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs))
                    open[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        T Read<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var v)) return defValue;
                if (v is T t) return t;
                throw new InvalidCastException("The preference " + key + " is not a " + typeof(T).Name);
            }
        }

        public string GetString(string key, string defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Save()
        {
            XElement map;
            lock (values)
                map = new XElement("map", values.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Value switch
                {
                    string s => new XElement("string", new XAttribute("name", kv.Key), s),
                    bool b => new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false")),
                    int i => new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i)),
                    long l => new XElement("long", new XAttribute("name", kv.Key), new XAttribute("value", l)),
                    float f => new XElement("float", new XAttribute("name", kv.Key), new XAttribute("value", f.ToString("R", CultureInfo.InvariantCulture))),
                    _ => null,
                }));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            lock (this) new XDocument(map).Save(file);
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var kv in changes)
                    {
                        if (kv.Value == null) prefs.values.Remove(kv.Key);
                        else prefs.values[kv.Key] = kv.Value;
                    }
                }
                prefs.Save();
                // Android's commit returns false when the file cannot be written; this stub always
                // returns true, and a write error throws out of Save instead.
                return true;
            }
        }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}
