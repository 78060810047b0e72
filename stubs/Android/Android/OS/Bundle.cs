// Stand-in for android.os.Bundle, IParcelable, PersistableBundle and Binder (window tokens): typed values by key.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject { }

    public interface IBinder : Android.Runtime.IJavaObject { }

    public class Binder : Java.Lang.Object, IBinder { }

    public class BaseBundle : Java.Lang.Object
    {
        protected readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
        public ICollection<string> KeySet() => values.Keys.ToList();
        public bool IsEmpty => values.Count == 0;
        public int Size() => values.Count;
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

        protected T Read<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;

        public string GetString(string key) => Read<string>(key, null);
        public string GetString(string key, string defaultValue) => Read(key, defaultValue);
        public int GetInt(string key) => Read(key, 0);
        public int GetInt(string key, int defaultValue) => Read(key, defaultValue);
        public long GetLong(string key, long defaultValue = 0) => Read(key, defaultValue);
        public bool GetBoolean(string key) => Read(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Read(key, defaultValue);
        public double GetDouble(string key, double defaultValue = 0) => Read(key, defaultValue);
        public string[] GetStringArray(string key) => Read<string[]>(key, null);

        public override string ToString() => "{" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }

    public class Bundle : BaseBundle
    {
        public Bundle() { }

        public Bundle(Bundle other)
        {
            if (other != null) PutAll(other);
        }

        public void PutAll(Bundle other)
        {
            foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }

        public void PutFloat(string key, float value) => values[key] = value;
        public void PutBundle(string key, Bundle value) => values[key] = value;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public void PutSerializable(string key, object value) => values[key] = value;
        public float GetFloat(string key, float defaultValue = 0) => Read(key, defaultValue);
        public Bundle GetBundle(string key) => Read<Bundle>(key, null);
        public IParcelable GetParcelable(string key) => Read<IParcelable>(key, null);
    }

    public sealed class PersistableBundle : BaseBundle { }
}
