// Part of the plain stand-in of the Android host: Android.Content (Context, Intent, preferences) and its PM/Res parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    /// <summary>The app's view of the system; every context here is an activity.</summary>
    public abstract class Context
    {
        public const string WifiService = "wifi";
        public const string ConnectivityService = "connectivity";
        public const string LayoutInflaterService = "layout_inflater";

        private Resources m_resources;

        internal static AndroidHost Host => AndroidHost.Current ?? throw new InvalidOperationException("no AndroidHost is running");

        public virtual Resources Resources => m_resources ?? (m_resources = new Resources(this));

        public virtual string PackageName => Host.Files.PackageName;

        public virtual PackageManager PackageManager => new PackageManager();

        public string GetString(int resId) => Host.Files.GetString(resId);

        public Drawable GetDrawable(int id) => new Drawable(Host.Files.DrawableName(id));

        /// <summary>The layout inflater for LayoutInflaterService; other services come from the device.</summary>
        public virtual object GetSystemService(string name)
        {
            if (name == LayoutInflaterService) return LayoutInflater.From(this);
            return Device.Current.GetSystemService(name);
        }

        /// <summary>
        /// The mode argument is not used in this stub, whereas Android checks it when opening the
        /// file and on newer versions rejects world-readable or world-writable modes.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        /// <summary>sdcard/Android/data/PACKAGE/files[/type] under the device's data folder (created).</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string dir = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files");
            if (!string.IsNullOrEmpty(type)) dir = Path.Combine(dir, type);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);

        public virtual Permission CheckSelfPermission(string permission) => Host.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// Does nothing in this stub; on Android it sets the base theme that views and dialogs
        /// created afterwards take their attributes from.
        /// </summary>
        public virtual void SetTheme(int resid) { }
    }

    /// <summary>Where an activity goes: a class of the app (explicit) or an action for other apps.</summary>
    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";

        private Dictionary<string, object> m_extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// packageContext is ignored here and only the class is kept, whereas Android builds a
        /// component name from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        /// <summary>The activity class of an explicit intent (null: the intent goes outside the app).</summary>
        public Type ComponentType { get; private set; }
        public string Action { get; set; }
        public string Type { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }

        /// <summary>A copy of the extras, or null when there are none (as on Android).</summary>
        public Bundle Extras => m_extras == null ? null : new Bundle(m_extras);

        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>Clears the data, as on Android.</summary>
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        /// <summary>Clears the type, as on Android.</summary>
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public Intent PutStringArrayListExtra(string name, IList<string> value) => Put(name, value == null ? null : new List<string>(value));

        public string GetStringExtra(string name) => Get(name) as string;
        public int GetIntExtra(string name, int defaultValue) => Get(name) is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name) is bool b ? b : defaultValue;
        public IList<string> GetStringArrayListExtra(string name) => Get(name) as IList<string>;

        private Intent Put(string name, object value)
        {
            if (m_extras == null) m_extras = new Dictionary<string, object>();
            m_extras[name] = value;
            return this;
        }

        private object Get(string name) => m_extras != null && m_extras.TryGetValue(name, out object v) ? v : null;

        /// <summary>"ACTION TYPE DATA key=value ..." (or the class of an explicit intent).</summary>
        public override string ToString()
        {
            // Android's own Intent.toString gives a braced "Intent { act=... }" form, so this
            // space-separated text does not match what Android prints.
            var parts = new List<string>();
            if (ComponentType != null) parts.Add(ComponentType.Name);
            if (Action != null) parts.Add(Action);
            if (Type != null) parts.Add(Type);
            if (Data != null) parts.Add(Data.ToString());
            if (m_extras != null)
            {
                foreach (var pair in m_extras)
                {
                    string value = pair.Value is string s ? "\"" + s + "\"" : pair.Value is IList<string> list ? "[" + string.Join(", ", list) + "]" : pair.Value?.ToString() ?? "null";
                    parts.Add(pair.Key + "=" + value);
                }
            }
            return string.Join(" ", parts);
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        ResetTaskIfNeeded = 0x200000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
    }

    public enum FileCreationMode
    {
        Private = 0,
        Append = 0x8000,
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>
    /// One preferences file, shared_prefs/NAME.xml under the device's data folder, in Android's
    /// format. Changes go in through an editor and are written by Commit/Apply.
    /// </summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> s_open = new Dictionary<string, SharedPreferences>();
        private readonly string m_file;
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        private SharedPreferences(string file)
        {
            m_file = file;
            if (!File.Exists(file)) return;
            // Only string, boolean and int entries are read here, and other elements are skipped.
            // Write stores only these kinds too, whereas Android's preferences file also holds
            // long, float and string-set entries.
            foreach (XElement e in XDocument.Load(file).Root.Elements())
            {
                string key = (string)e.Attribute("name");
                if (e.Name == "string") m_values[key] = e.Value;
                else if (e.Name == "boolean") m_values[key] = (string)e.Attribute("value") == "true";
                else if (e.Name == "int") m_values[key] = int.Parse((string)e.Attribute("value"));
            }
        }

        public static SharedPreferences Get(string name)
        {
            string file = Path.Combine(Device.Current.DataDir, "shared_prefs", name + ".xml");
            lock (s_open)
            {
                if (!s_open.TryGetValue(file, out SharedPreferences prefs)) s_open[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        /// <summary>
        /// A stored value of another type gives defValue here in GetString and GetBoolean, whereas
        /// Android's getString and getBoolean throw a ClassCastException in that case.
        /// </summary>
        public string GetString(string key, string defValue) { lock (m_values) return m_values.TryGetValue(key, out object v) && v is string s ? s : defValue; }
        public bool GetBoolean(string key, bool defValue) { lock (m_values) return m_values.TryGetValue(key, out object v) && v is bool b ? b : defValue; }
        public bool Contains(string key) { lock (m_values) return m_values.ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        private void Write(bool clear, Dictionary<string, object> puts, HashSet<string> removes)
        {
            lock (m_values)
            {
                if (clear) m_values.Clear();
                foreach (string key in removes) m_values.Remove(key);
                foreach (var pair in puts) m_values[pair.Key] = pair.Value;
                var map = new XElement("map", m_values.Select(p => p.Value is string s
                    ? new XElement("string", new XAttribute("name", p.Key), s)
                    : new XElement(p.Value is bool ? "boolean" : "int", new XAttribute("name", p.Key), new XAttribute("value", p.Value is bool b ? (b ? "true" : "false") : p.Value.ToString()))));
                Directory.CreateDirectory(Path.GetDirectoryName(m_file));
                new XDocument(map).Save(m_file);
            }
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences m_prefs;
            private readonly Dictionary<string, object> m_puts = new Dictionary<string, object>();
            private readonly HashSet<string> m_removes = new HashSet<string>();
            private bool m_clear;

            public Editor(SharedPreferences prefs) { m_prefs = prefs; }
            public ISharedPreferencesEditor PutString(string key, string value)
            {
                if (value == null) return Remove(key);
                m_puts[key] = value; m_removes.Remove(key); return this;
            }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { m_puts[key] = value; m_removes.Remove(key); return this; }
            public ISharedPreferencesEditor Remove(string key) { m_removes.Add(key); m_puts.Remove(key); return this; }
            public ISharedPreferencesEditor Clear() { m_clear = true; return this; }
            /// <summary>
            /// Commit always returns true here, and a failed write surfaces as an exception from
            /// Write, whereas Android's commit returns false when the file cannot be written.
            /// </summary>
            public bool Commit() { m_prefs.Write(m_clear, m_puts, m_removes); m_puts.Clear(); m_removes.Clear(); m_clear = false; return true; }
            /// <summary>
            /// Apply writes the file synchronously here, unlike Android, which updates the
            /// in-memory values at once and writes the file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000,
    }

    public class ResolveInfo { }

    /// <summary>No other apps are installed: no activity answers an intent.</summary>
    public class PackageManager
    {
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration
    {
        public Orientation Orientation { get; set; }
        public int ScreenWidthDp { get; set; }
        public int ScreenHeightDp { get; set; }
    }

    /// <summary>The app's resources and the screen they are shown on (the device's screen settings).</summary>
    public class Resources
    {
        private readonly Context m_context;

        internal Resources(Context context) { m_context = context; }

        public DisplayMetrics DisplayMetrics
        {
            get
            {
                ScreenSettings s = Device.Current.Settings.Screen;
                // ScaledDensity is set equal to Density, so the user's font scale has no effect,
                // unlike Android, where it is the density times the font scale.
                return new DisplayMetrics { WidthPixels = s.WidthPixels, HeightPixels = s.HeightPixels, Density = s.Density, DensityDpi = (int)(s.Density * 160), ScaledDensity = s.Density };
            }
        }

        public Configuration Configuration
        {
            get
            {
                DisplayMetrics m = DisplayMetrics;
                return new Configuration
                {
                    Orientation = m.WidthPixels > m.HeightPixels ? Orientation.Landscape : Orientation.Portrait,
                    ScreenWidthDp = (int)(m.WidthPixels / m.Density),
                    ScreenHeightDp = (int)(m.HeightPixels / m.Density),
                };
            }
        }

        public string GetString(int id) => Context.Host.Files.GetString(id);

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
