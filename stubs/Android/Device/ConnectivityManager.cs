// Part of the plain stand-in of the Android host (the device): android.net connectivity (active network, DHCP info).
using System;
using Android.Host;
using Android.Net.Wifi;

namespace Android.Net
{
    /// <summary>The active network.</summary>
    public class NetworkInfo
    {
        /// <summary>"WIFI" or "MOBILE".</summary>
        public string TypeName { get; set; }
        public bool IsConnected { get; set; }
    }

    /// <summary>Addresses handed out by the joined access point; 0 when not joined.</summary>
    public class DhcpInfo
    {
        public int ServerAddress { get; set; }
        public int Gateway { get; set; }
    }

    public class ConnectivityManager
    {
        private readonly DeviceSettings m_settings;
        private readonly WifiManager m_wifiManager;

        internal ConnectivityManager(DeviceSettings settings, WifiManager wifiManager)
        {
            m_settings = settings;
            m_wifiManager = wifiManager;
        }

        /// <summary>"WIFI" when joined to an access point, else "MOBILE" when mobile data is on, else null.</summary>
        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                if (m_wifiManager.IsJoined) return new NetworkInfo { TypeName = "WIFI", IsConnected = true };
                if (m_settings.MobileData) return new NetworkInfo { TypeName = "MOBILE", IsConnected = true };
                return null;
            }
        }
    }
}
