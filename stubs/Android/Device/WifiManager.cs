// Part of the plain stand-in of the Android host (the device): Wi-Fi (android.net.wifi) over device.json's access points.
using System;
using System.Collections.Generic;
using System.Net;
using Android.Host;
using Android.Net;

namespace Android.Net.Wifi
{
    public enum WifiState
    {
        Disabling = 0,
        Disabled = 1,
        Enabling = 2,
        Enabled = 3,
        Unknown = 4,
    }

    public enum ProtocolType { Wpa = 0, Rsn = 1 }

    public enum KeyManagementType { None = 0, WpaPsk = 1, WpaEap = 2, Ieee8021x = 3 }

    public enum GroupCipherType { Wep40 = 0, Wep104 = 1, Tkip = 2, Ccmp = 3 }

    /// <summary>An access point found by the last scan.</summary>
    public class ScanResult
    {
        public string Ssid { get; set; }
        public string Bssid { get; set; }
    }

    /// <summary>The current Wi-Fi connection (a snapshot).</summary>
    public class WifiInfo
    {
        /// <summary>null when not joined.</summary>
        public string BSSID { get; set; }
        /// <summary>Quoted SSID, or "&lt;unknown ssid&gt;" when not joined.</summary>
        public string SSID { get; set; } = "<unknown ssid>";
        public int NetworkId { get; set; } = -1;
    }

    /// <summary>A saved network. Ssid and PreSharedKey are quoted as on Android.</summary>
    public class WifiConfiguration
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
        public int NetworkId { get; set; } = -1;
        public Java.Util.BitSet AllowedProtocols { get; set; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedKeyManagement { get; set; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedGroupCiphers { get; set; } = new Java.Util.BitSet();

        internal WifiConfiguration Copy(int networkId)
        {
            return new WifiConfiguration
            {
                Ssid = Ssid, PreSharedKey = PreSharedKey, NetworkId = networkId,
                AllowedProtocols = AllowedProtocols, AllowedKeyManagement = AllowedKeyManagement,
                AllowedGroupCiphers = AllowedGroupCiphers,
            };
        }
    }

    /// <summary>
    /// Wi-Fi of the phone. Networks are joined at once: EnableNetwork with disableOthers selects the
    /// network and joins the access point with the configuration's SSID when it is in range and the
    /// key matches its password, else leaves the phone disconnected. Safe to call from any thread.
    /// </summary>
    public class WifiManager
    {
        private readonly object m_lock = new object();
        private readonly DeviceSettings m_settings;
        private readonly List<WifiConfiguration> m_configs = new List<WifiConfiguration>();
        private int m_nextId;
        private bool m_enabled;
        private AccessPointSettings m_joined;
        private int m_joinedId = -1;

        internal WifiManager(DeviceSettings settings)
        {
            m_settings = settings;
            m_enabled = settings.WifiEnabled;
            if (m_enabled && !string.IsNullOrEmpty(settings.ConnectedSsid)) m_joined = FindAccessPoint(settings.ConnectedSsid);
        }

        public WifiState WifiState
        {
            get { lock (m_lock) return m_enabled ? WifiState.Enabled : WifiState.Disabled; }
        }

        /// <summary>Turns Wi-Fi on or off; off drops the connection.</summary>
        public bool SetWifiEnabled(bool enabled)
        {
            lock (m_lock)
            {
                m_enabled = enabled;
                if (!enabled) Leave();
                return true;
            }
        }

        /// <summary>Connected to an access point (used by ConnectivityManager).</summary>
        internal bool IsJoined
        {
            get { lock (m_lock) return m_enabled && m_joined != null; }
        }

        /// <summary>One result per access point in range; empty while Wi-Fi is off.</summary>
        public IList<ScanResult> ScanResults
        {
            get
            {
                lock (m_lock)
                {
                    var results = new List<ScanResult>();
                    if (!m_enabled) return results;
                    foreach (AccessPointSettings ap in AccessPoints())
                        results.Add(new ScanResult { Ssid = ap.Ssid ?? "", Bssid = ap.Bssid ?? "" });
                    return results;
                }
            }
        }

        public WifiInfo ConnectionInfo
        {
            get
            {
                lock (m_lock)
                {
                    if (m_joined == null) return new WifiInfo();
                    return new WifiInfo { BSSID = m_joined.Bssid, SSID = Quote(m_joined.Ssid), NetworkId = m_joinedId };
                }
            }
        }

        /// <summary>ServerAddress (and Gateway): the joined access point's address, little-endian; 0 when not joined.</summary>
        public DhcpInfo DhcpInfo
        {
            get
            {
                lock (m_lock)
                {
                    int address = m_joined == null ? 0 : ToLittleEndian(m_joined.Address);
                    return new DhcpInfo { ServerAddress = address, Gateway = address };
                }
            }
        }

        /// <summary>Copies of the saved networks.</summary>
        public IList<WifiConfiguration> ConfiguredNetworks
        {
            get
            {
                lock (m_lock)
                {
                    var list = new List<WifiConfiguration>();
                    foreach (WifiConfiguration config in m_configs) list.Add(config.Copy(config.NetworkId));
                    return list;
                }
            }
        }

        /// <summary>Saves a copy of the configuration; returns its new id, or -1 without an SSID.</summary>
        public int AddNetwork(WifiConfiguration config)
        {
            if (config == null || string.IsNullOrEmpty(Unquote(config.Ssid))) return -1;
            lock (m_lock)
            {
                int id = m_nextId++;
                m_configs.Add(config.Copy(id));
                return id;
            }
        }

        /// <summary>Replaces the saved network with config.NetworkId; -1 when there is none.</summary>
        public int UpdateNetwork(WifiConfiguration config)
        {
            if (config == null) return -1;
            lock (m_lock)
            {
                int index = m_configs.FindIndex(c => c.NetworkId == config.NetworkId);
                if (index < 0) return -1;
                m_configs[index] = config.Copy(config.NetworkId);
                return config.NetworkId;
            }
        }

        public bool SaveConfiguration()
        {
            return true;
        }

        /// <summary>Disabling the joined network drops the connection.</summary>
        public bool DisableNetwork(int netId)
        {
            lock (m_lock)
            {
                WifiConfiguration config = Find(netId);
                if (config == null) return false;
                if (m_joined != null && Unquote(config.Ssid) == m_joined.Ssid) Leave();
                return true;
            }
        }

        /// <summary>
        /// With disableOthers (Android's way to select a network) joins the network if it is in range
        /// and its key matches, else leaves the phone disconnected; without it only enables it.
        /// </summary>
        public bool EnableNetwork(int netId, bool disableOthers)
        {
            lock (m_lock)
            {
                WifiConfiguration config = Find(netId);
                if (config == null) return false;
                if (!disableOthers) return true;
                Leave();
                if (!m_enabled) return true;

                AccessPointSettings ap = FindAccessPoint(Unquote(config.Ssid));
                if (ap != null && Unquote(config.PreSharedKey) == (ap.Password ?? ""))
                {
                    m_joined = ap;
                    m_joinedId = netId;
                }
                return true;
            }
        }

        private void Leave()
        {
            m_joined = null;
            m_joinedId = -1;
        }

        private WifiConfiguration Find(int netId)
        {
            return m_configs.Find(c => c.NetworkId == netId);
        }

        private IEnumerable<AccessPointSettings> AccessPoints()
        {
            return m_settings.AccessPoints ?? new List<AccessPointSettings>();
        }

        private AccessPointSettings FindAccessPoint(string ssid)
        {
            foreach (AccessPointSettings ap in AccessPoints())
                if (ap.Ssid == ssid) return ap;
            return null;
        }

        private static string Quote(string s)
        {
            return "\"" + s + "\"";
        }

        private static string Unquote(string s)
        {
            if (s == null) return "";
            if (s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"")) return s.Substring(1, s.Length - 2);
            return s;
        }

        /// <summary>127.0.0.1 -> 0x0100007F, as Android gives IPv4 addresses.</summary>
        private static int ToLittleEndian(string address)
        {
            IPAddress ip;
            if (string.IsNullOrEmpty(address) || !IPAddress.TryParse(address, out ip)) return 0;
            byte[] b = ip.GetAddressBytes();
            if (b.Length != 4) return 0;
            return b[0] | (b[1] << 8) | (b[2] << 16) | (b[3] << 24);
        }
    }
}
