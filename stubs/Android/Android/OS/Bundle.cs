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

        protected T Read<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;

        public string GetString(string key) => Read<string>(key, null);
        public int GetInt(string key, int defaultValue) => Read(key, defaultValue);
        public bool GetBoolean(string key, bool defaultValue) => Read(key, defaultValue);
        public double GetDouble(string key, double defaultValue = 0) => Read(key, defaultValue);

        /// <summary>
        /// Android's Bundle prints as Bundle[{key=value, ...}]; this stub gives only the braces
        /// part.
        /// </summary>
        public override string ToString() => "{" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
    }

    public class Bundle : BaseBundle
    {
        public Bundle() { }

        public Bundle(Bundle other)
        {
            // A null bundle gives an empty one here, where Android's copy constructor throws.
            if (other != null) PutAll(other);
        }

        public void PutAll(Bundle other)
        {
            foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }

        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public IParcelable GetParcelable(string key) => Read<IParcelable>(key, null);
    }

    public sealed class PersistableBundle : BaseBundle { }
}
