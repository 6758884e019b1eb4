// Part of the plain stand-in of the Android host: Android.OS (Bundle, Handler, Environment).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Host;

namespace Android.OS
{
    /// <summary>Marks what an intent can carry as a parcelable extra (e.g. a Uri).</summary>
    public interface IParcelable { }

    /// <summary>A read-only copy of an intent's extras.</summary>
    public sealed class Bundle
    {
        private readonly Dictionary<string, object> m_map;

        public Bundle() { m_map = new Dictionary<string, object>(); }
        internal Bundle(Dictionary<string, object> map) { m_map = new Dictionary<string, object>(map); }

        public bool ContainsKey(string key) => m_map.ContainsKey(key);
        public ICollection<string> KeySet() => m_map.Keys;
        public string GetString(string key) => m_map.TryGetValue(key, out object v) ? v as string : null;
        public IList<string> GetStringArrayList(string key) => m_map.TryGetValue(key, out object v) ? v as IList<string> : null;
        public bool GetBoolean(string key) => GetBoolean(key, false);
        public bool GetBoolean(string key, bool defaultValue) => m_map.TryGetValue(key, out object v) && v is bool b ? b : defaultValue;
        public int GetInt(string key, int defaultValue) => m_map.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    }

    /// <summary>Posts work to the looper of the thread that made it (here: the UI thread).</summary>
    public class Handler
    {
        private readonly SynchronizationContext m_looper;

        public Handler()
        {
            m_looper = SynchronizationContext.Current as UiLooper
                ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()");
        }

        public bool Post(Action action)
        {
            m_looper.Post(_ => action(), null);
            return true;
        }
    }

    public static class Environment
    {
        /// <summary>The phone's shared storage: sdcard/ under the device's data folder (created).</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string dir = Path.Combine(Device.Current.DataDir, "sdcard");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }
    }
}
