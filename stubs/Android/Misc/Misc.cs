// Part of the plain stand-in of the Android host: small framework pieces (Util, Text, Runtime, Manifest, R, Uri, java.io.File).
using System;
using System.Collections.Generic;

namespace Android.Util
{
    /// <summary>The attributes of a layout element, given to a view's constructor.</summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public int DensityDpi { get; set; }
        public float ScaledDensity { get; set; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x1,
        ClassNumber = 0x2,
        TextVariationPassword = 0x80,
        TextVariationVisiblePassword = 0x90,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount;
        }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Runtime
{
    /// <summary>Marks an enum parameter generated from Java int constants (no effect).</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>A dictionary as handed to Java APIs (e.g. SimpleAdapter rows).</summary>
    public class JavaDictionary<K, V> : Dictionary<K, V> { }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string ChangeWifiState = "android.permission.CHANGE_WIFI_STATE";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The framework's own resources (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleListItem2 = 17367044;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Text1 = 16908308;
            public const int Text2 = 16908309;
            public const int Home = 16908332;
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Android.OS.IParcelable
    {
        private readonly string m_text;
        private Uri(string text) { m_text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme { get { int i = m_text.IndexOf(':'); return i < 0 ? null : m_text.Substring(0, i); } }
        public override string ToString() => m_text;
    }
}

namespace Java.IO
{
    /// <summary>A path name, as java.io.File.</summary>
    public class File
    {
        public File(string pathname) { Path = pathname; }
        /// <summary>
        /// Path.Combine keeps only child when child is rooted, so ("/a", "/b") gives "/b", whereas
        /// java.io.File joins them into "/a/b".
        /// </summary>
        public File(string parent, string child) { Path = global::System.IO.Path.Combine(parent, child); }
        public string Path { get; }
        /// <summary>
        /// GetFullPath also folds "." and ".." segments, which java.io.File's getAbsolutePath keeps
        /// (only getCanonicalPath removes them).
        /// </summary>
        public string AbsolutePath => global::System.IO.Path.GetFullPath(Path);
        public string Name => global::System.IO.Path.GetFileName(Path);
        public bool Exists() => global::System.IO.File.Exists(Path) || global::System.IO.Directory.Exists(Path);
        public override string ToString() => Path;
    }
}
