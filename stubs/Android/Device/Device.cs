// Part of the plain stand-in of the Android host (the device): system services, data folder, proxy.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Android.Net;
using Android.Net.Wifi;

namespace Android.Host
{
    /// <summary>The phone: holds its settings and the system services the app asks for.</summary>
    public class Device
    {
        private static Device s_current;
        private static readonly object s_currentLock = new object();

        private readonly WifiManager m_wifiManager;
        private readonly ConnectivityManager m_connectivityManager;

        public Device(DeviceSettings settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            Settings = settings;
            DataDir = ExpandHome(string.IsNullOrEmpty(settings.DataDir) ? "~/.otdr-droid-standin" : settings.DataDir);
            Directory.CreateDirectory(DataDir);

            m_wifiManager = new WifiManager(settings);
            m_connectivityManager = new ConnectivityManager(settings, m_wifiManager);
        }

        /// <summary>The device the host runs on; when none was set, one from DeviceSettings.Load(null).</summary>
        public static Device Current
        {
            get
            {
                lock (s_currentLock)
                {
                    if (s_current == null) s_current = new Device(DeviceSettings.Load(null));
                    return s_current;
                }
            }
            set
            {
                lock (s_currentLock) s_current = value;
            }
        }

        public DeviceSettings Settings { get; }

        /// <summary>Absolute data folder ("~" expanded); created when missing.</summary>
        public string DataDir { get; }

        /// <summary>"wifi" and "connectivity" give their manager (the same each time); else null.</summary>
        public object GetSystemService(string name)
        {
            switch (name)
            {
                case "wifi": return m_wifiManager;
                case "connectivity": return m_connectivityManager;
                default: return null;
            }
        }

        /// <summary>Routes every HttpClient through the phone's network: the proxy of the settings.</summary>
        public void ApplyProxy()
        {
            if (!string.IsNullOrEmpty(Settings.Proxy)) HttpClient.DefaultProxy = new WebProxy(Settings.Proxy);
        }

        private static string ExpandHome(string path)
        {
            if (path == "~" || path.StartsWith("~/") || path.StartsWith("~\\"))
            {
                string home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                path = path.Length <= 2 ? home : Path.Combine(home, path.Substring(2));
            }
            return Path.GetFullPath(path);
        }
    }
}
