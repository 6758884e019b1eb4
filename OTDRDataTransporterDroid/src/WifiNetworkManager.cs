/*
 * Wraps the Android Wi-Fi and connectivity services to check and toggle Wi-Fi, classify the active
 * network and list scanned SSIDs. It identifies the connected access point by the first eight
 * characters of its BSSID and maps that prefix to a device type or base URL. When the prefix is
 * not recognised, it sends a blocking HTTP probe to command.cgi on the DHCP server. If that gets
 * no reply, it tries the last address stored through StationModeData. It can move the device onto
 * a given SSID, or onto mobile data, by polling for up to about 15 seconds. It also keeps per-SSID
 * passwords in a private preferences file. Each method looks up system services from the Context
 * it is given.
 */
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OTDR_Data_Transporter.Droid
{
    public class WifiNetworkManager
    {
        /// <summary>
        /// Coarse type of the active connection as reported by getNetworkInfo.
        /// </summary>
        public enum NETWORK_INFO
        {
            NO_NETWORK = 0,
            WIFI,
            MOBILE,
        };

        /// <summary>
        /// Preferences file that holds passwords keyed by SSID, used by the last three methods.
        /// </summary>
        private const string PREFS_NETWORK_PASSWORD = "network";
        private const string PREFS_NETWORK_FLASHAIR = "flashair";
        private const string PREFS_NETWORK_OTHERS = "others";

        // 無線LAN親機のベンダー
        public const string BSSID_VENDOR_WELBETOR = "ac:3f:a4";
        /// <summary>
        /// Prefixes are in upper case; lookups upper-case the eight-character BSSID prefix before
        /// comparing. BSSID_VENDOR_WELBETOR is compared as-is.
        /// </summary>
        public static readonly List<string> BSSID_VENDOR_TOSHIBA = new List<string>() { "00:08:0D", "00:0E:7B", "00:15:B7", "00:1C:7E", "00:23:18", "78:D6:B2", "88:73:84", "B8:6B:23", "E8:9D:87", "E8:E0:B7", "EC:21:E5", "F4:64:5D", "00:00:39", "E8:3A:97", "24:2F:FA", "8C:E3:8E", "98:6D:C8", "FC:00:12", "00:06:00", "C0:F9:45" };
        /// <summary>
        /// A BSSID with this prefix stops both detection methods with no device or URL.
        /// </summary>
        public const string BSSID_VENDOR_NONE = "00:00:00";

        // ステーションモード接続用
        private Model.StationModeData m_stationModeData = new Model.StationModeData();


        /// <summary>
        /// Wifi状態取得
        /// </summary>
        /// <param name="context"></param>
        /// <returns>: 状態</returns>
        public bool getWifiState(Context context)
        {
            var wifiMgr = context.GetSystemService(Context.WifiService) as WifiManager;
            bool ret = false;

            // Only Enabled counts; enabling, disabling and unknown states return false.
            if (WifiState.Enabled == wifiMgr.WifiState) ret = true;

            return ret;
        }

        /// <summary>
        /// Wifi状態設定(true: Enable, false: Disable)
        /// </summary>
        /// <param name="context"></param>
        /// <param name="isWifiOn">: Wifi状態</param>
        public void setWifiState(Context context, bool isWifiOn)
        {
            var wifiMgr = context.GetSystemService(Context.WifiService) as WifiManager;
            wifiMgr.SetWifiEnabled(isWifiOn);
        }

        /// <summary>
        /// 接続状態取得
        /// </summary>
        /// <param name="context"></param>
        /// <returns>接続状態</returns>
        public NETWORK_INFO getNetworkInfo(Context context)
        {
            var connMgr = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
            var networkInfo = connMgr.ActiveNetworkInfo;
            var ret = NETWORK_INFO.NO_NETWORK;

            // Classification relies on the TypeName text. Connected networks of any other type,
            // such as Ethernet, still return NO_NETWORK.
            if (null != networkInfo && networkInfo.IsConnected)
            {
                if (networkInfo.TypeName.Equals("WIFI"))
                {
                    ret = NETWORK_INFO.WIFI;
                }
                else if (networkInfo.TypeName.Equals("MOBILE"))
                {
                    ret = NETWORK_INFO.MOBILE;
                }
            }

            return ret;
        }

        /// <summary>
        /// 検出しているSSIDリストを取得
        /// </summary>
        /// <param name="context"></param>
        /// <returns>検出しているSSIDリスト</returns>
        public List<string> getSSIDList(Context context)
        {
            var wifiManager = context.GetSystemService(Context.WifiService) as WifiManager;
            var SSIDList = new List<string>();

            // Uses the results of the last scan without starting a new one. SSIDs are kept in scan
            // order, duplicates included, and hidden networks with empty SSIDs are skipped. The
            // list is empty when Wi-Fi is off.
            if (WifiState.Enabled == wifiManager.WifiState)
            {
                foreach (var result in wifiManager.ScanResults)
                {
                    var SSID = result.Ssid;
                    if (false == SSID.Equals(""))
                    {
                        SSIDList.Add(SSID);
                    }
                }
            }

            return SSIDList;
        }


        /// <summary>
        /// FlashAirの (を含む) ネットワークの無線LAN親機のSSID一覧を取得
        /// </summary>
        /// <param name="context"></param>
        /// <returns>FlashAirの (を含む) ネットワークの無線LAN親機のSSID一覧</returns>
        public List<string> getFlashAirSSIDList(Context context)
        {
            var wifiManager = context.GetSystemService(Context.WifiService) as WifiManager;
            var SSIDList = new List<string>();

            if (WifiState.Enabled == wifiManager.WifiState)
            {
                foreach (var result in wifiManager.ScanResults)
                {
                    var SSID = result.Ssid;
                    // First eight characters of the BSSID are the three-octet vendor prefix, for
                    // example "00:08:0D".
                    var bssid = result.Bssid.Substring(0, 8);
                    if (false == SSID.Equals("")
                        &&
                        (BSSID_VENDOR_TOSHIBA.Contains(bssid.ToUpper()) || bssid.Equals(BSSID_VENDOR_WELBETOR))
                        )
                    {
                        SSIDList.Add(SSID);
                    }
                }
            }

            return SSIDList;
        }



        /// <summary>
        /// 接続ネットワークのMACアドレス取得
        /// </summary>
        /// <param name="context"></param>
        /// <returns>MACアドレス</returns>
        public string GetNetworkVendor(Context context)
        {
            var wifiManager = context.GetSystemService(Context.WifiService) as WifiManager;
            var ret = "";

            // Returns an empty string when no access point is associated, otherwise its
            // eight-character prefix.
            if (null != wifiManager.ConnectionInfo.BSSID)
            {
                ret = wifiManager.ConnectionInfo.BSSID.Substring(0, 8);
            }

            return ret;
        }


        /// <summary>
        /// 接続デバイス取得
        /// </summary>
        /// <param name="context"></param>
        /// <returns>接続デバイス</returns>
        public FileListOperation.CONNECTED_DEVICE GetConnectedDevice(Context context)
        {
            // Checks in this order: Wi-Fi off or BSSID_VENDOR_NONE gives NONE, then the two known
            // prefixes, then an HTTP probe of the DHCP server. An empty prefix, meaning no BSSID,
            // falls through to that probe.
            var ret = FileListOperation.CONNECTED_DEVICE.NONE;

            // ステーションモード設定
            if (false == getWifiState(context)) return ret;

            // ネットワークの親機の種類
            string bssid = GetNetworkVendor(context);
            if (bssid.Equals(BSSID_VENDOR_NONE)) return ret;

            // 親機の種類を判別する
            if (bssid.Equals(BSSID_VENDOR_WELBETOR))
            {
                ret = FileListOperation.CONNECTED_DEVICE.AQ1000;
            }
            else if (BSSID_VENDOR_TOSHIBA.Contains(bssid.ToUpper()))
            {
                ret = FileListOperation.CONNECTED_DEVICE.FLASH_AIR;
            }
            else
            {
                // IPアドレスを取得する
                string IPAddress = GetDHCPAddress(context);

                // Blocks the caller for the length of the HTTP request.
                if (CheckConnection(IPAddress))
                {
                    ret = FileListOperation.CONNECTED_DEVICE.AQ1210;
                }
                else
                {
                    ret = FileListOperation.CONNECTED_DEVICE.OTHER;
                }
            }

            return ret;
        }


        /// <summary>
        /// ホスト名に対し、command.cgiが実行できるかチェックする
        /// </summary>
        /// <param name="hostName"></param>
        /// <returns></returns>
        private bool CheckConnection(string hostName)
        {
            bool ret = false;

            // Any exception, including a failed connection, leaves the result false.
            try
            {
                string checkUrl = "http://" + hostName + "/cgi-bin/command.cgi?op=104";
                string result = HttpConnection.Get(checkUrl).Result;

                // 応答が空でなければcommand.cgiが有効な状態とする
                if (string.IsNullOrEmpty(result) == false)
                {
                    ret = true;
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// 接続ネットワークのDHCPサーバーアドレスを取得する
        /// </summary>
        /// <param name="context"></param>
        /// <returns>サーバアドレス</returns>
        private string GetDHCPAddress(Context context)
        {
            var wifiManager = context.GetSystemService(Context.WifiService) as WifiManager;

            // IPアドレス
            int ip = wifiManager.DhcpInfo.ServerAddress;
            byte[] ByteIp = {
                (byte)((ip >> 0) & 0xFF),
                (byte)((ip >> 8) & 0xFF),
                (byte)((ip >> 16) & 0xFF),
                (byte)((ip >> 24) & 0xFF) };

            return ByteIp[0] + "." + ByteIp[1] + "." + ByteIp[2] + "." + ByteIp[3];
        }

        /// <summary>
        /// ネットワーク内の無線LAN親機がアクセス可能かどうか取得する
        /// </summary>
        /// <param name="context"></param>
        /// <param name="accessPointUrl"></param>
        /// <returns></returns>
        public bool GetAccessPointUrl(Context context, ref string accessPointUrl, bool tryCheckStationMode = true)
        {
            // The URL is set only when a route is found. The first known prefix gets a fixed
            // host-name URL and the second the DHCP server's cgi-bin URL, both without a probe. An
            // empty prefix uses the last tried address. Any other prefix probes the DHCP server,
            // then the last tried address. With Wi-Fi off, only the last tried address is tried,
            // and only when tryCheckStationMode is true.
            bool ret = false;

            // ステーションモード設定
            if (getWifiState(context))
            {
                // 異なるネットワークの無線LAN親機か判別する
                string vendor = GetNetworkVendor(context);
                // An empty vendor string passes this test and is handled by the IsNullOrEmpty
                // branch below.
                if (false == vendor.Equals(BSSID_VENDOR_NONE))
                {
                    if (BSSID_VENDOR_TOSHIBA.Contains(vendor.ToUpper()))
                    {
                        accessPointUrl = "http://" + "flashair/";
                        ret = true;
                    }
                    else if (vendor.Equals(BSSID_VENDOR_WELBETOR))
                    {
                        // IPアドレスを取得する
                        int ip = (context.GetSystemService(Context.WifiService) as WifiManager).DhcpInfo.ServerAddress;
                        byte[] ByteIp = {
                                (byte)((ip >> 0) & 0xFF),
                                (byte)((ip >> 8) & 0xFF),
                                (byte)((ip >> 16) & 0xFF),
                                (byte)((ip >> 24) & 0xFF) };

                        string IPAddress = ByteIp[0] + "." + ByteIp[1] + "." + ByteIp[2] + "." + ByteIp[3];
                        accessPointUrl = "http://" + IPAddress + "/cgi-bin/";
                        ret = true;
                    }
                    else if (string.IsNullOrEmpty(vendor))
                    {
                        var model = new Model.StationModeData();
                        // lastInfo is read but only the address is needed for the probe; an unset
                        // address is an empty string.
                        model.ReadLastTryConnectData(context, out string lastIpAddr, out string lastInfo);

                        ret = m_stationModeData.TryCreateAQXXXXUrl(lastIpAddr, ref accessPointUrl);
                    }
                    else
                    {
                        // IPアドレスを取得する
                        int ip = (context.GetSystemService(Context.WifiService) as WifiManager).DhcpInfo.ServerAddress;
                        byte[] ByteIp = {
                                (byte)((ip >> 0) & 0xFF),
                                (byte)((ip >> 8) & 0xFF),
                                (byte)((ip >> 16) & 0xFF),
                                (byte)((ip >> 24) & 0xFF) };

                        string IPAddress = ByteIp[0] + "." + ByteIp[1] + "." + ByteIp[2] + "." + ByteIp[3];


                        bool detectResult = false;

                        // 1回目探索 
                        if (string.IsNullOrEmpty(HttpConnection.Get("http://" + IPAddress + "/cgi-bin/command.cgi?op=104").Result) == false)
                        {
                            detectResult = true;
                        }

                        if (detectResult)
                        {
                            ret = true;
                            accessPointUrl = "http://" + IPAddress + "/cgi-bin/";

                        }
                        else    // ステーションモード利用接続可能か判定
                        {
                            var model = new Model.StationModeData();
                            model.ReadLastTryConnectData(context, out string lastIpAddr, out string lastInfo);

                            ret = m_stationModeData.TryCreateAQXXXXUrl(lastIpAddr, ref accessPointUrl);
                        }
                    }
                }
            }
            else
            {
                if (tryCheckStationMode)
                {
                    var model = new Model.StationModeData();
                    model.ReadLastTryConnectData(context, out string lastIpAddr, out string lastInfo);

                    ret = m_stationModeData.TryCreateAQXXXXUrl(lastIpAddr, ref accessPointUrl);
                }
            }

            return ret;
        }

        public async Task<bool> connectWiFi(Context context, string ssid, string password)
        {
            bool isConnected = false;

            // Proceeds only if the SSID appears in the current scan results; otherwise returns
            // false at once.
            if (getSSIDList(context).Contains(ssid))
            {
                var wifiManager = context.GetSystemService(Context.WifiService) as WifiManager;
                int networkId = -1;

                //設定済みのWi-FiApから対象のWi-Fiの設定を探す
                foreach (var wifiApInfo in wifiManager.ConfiguredNetworks)
                {
                    // Configured SSIDs carry surrounding quotes, which are stripped for the
                    // comparison. If several entries match, the last one wins.
                    if (wifiApInfo.Ssid.Replace("\"", "").Equals(ssid))
                    {
                        networkId = wifiApInfo.NetworkId;
                    }
                }

                //設定されていない場合は追加
                if (-1 == networkId)
                {
                    var wifiApConfig = new WifiConfiguration();
                    // Quotes tell WifiConfiguration that the SSID and the pre-shared key are plain
                    // ASCII text rather than hex.
                    wifiApConfig.Ssid = "\"" + ssid + "\"";
                    wifiApConfig.AllowedProtocols.Set((int)ProtocolType.Rsn);
                    wifiApConfig.AllowedProtocols.Set((int)ProtocolType.Wpa);
                    wifiApConfig.AllowedKeyManagement.Set((int)KeyManagementType.WpaEap);
                    wifiApConfig.AllowedKeyManagement.Set((int)KeyManagementType.WpaPsk);
                    wifiApConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Wep40);
                    wifiApConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Wep104);
                    wifiApConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Ccmp);
                    wifiApConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Tkip);
                    wifiApConfig.PreSharedKey = "\"" + password + "\"";
                    networkId = wifiManager.AddNetwork(wifiApConfig);

                    // AddNetwork returns -1 on failure, which skips saving and the whole connect
                    // step below.
                    if (-1 != networkId)
                    {
                        wifiManager.SaveConfiguration();
                        wifiManager.UpdateNetwork(wifiApConfig);
                    }
                }

                //設定が正しくできていればnetworkIdがWi-FiApIDとして取得できている
                if (-1 != networkId)
                {
                    // Every configured network is disabled first. The target is the only one not
                    // re-enabled, until it is enabled with disableOthers true.
                    foreach (var wifiApInfo in wifiManager.ConfiguredNetworks)
                    {
                        wifiManager.DisableNetwork(wifiApInfo.NetworkId);
                    }

                    //対象以外のWi-Fiを有効にする
                    foreach (var wifiApInfo in wifiManager.ConfiguredNetworks)
                    {
                        if (wifiApInfo.NetworkId != networkId)
                        {
                            // Re-enables the others without selecting them: disableOthers is
                            // false, so no connection to them is attempted.
                            wifiManager.EnableNetwork(wifiApInfo.NetworkId, false);
                        }
                    }

                    //指定のWi-Fiへ接続する
                    wifiManager.EnableNetwork(networkId, true);

                    //指定のWi-Fi接続判定
                    var cm = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
                    // The check runs before each 1-second delay, so the first check is immediate
                    // and the wait lasts about 15 seconds at most. A null ActiveNetworkInfo
                    // compares unequal to true.
                    int timeOut = 15;
                    for (int i = 0; i < timeOut; i++)
                    {
                        if ((true == cm.ActiveNetworkInfo?.IsConnected) && (NETWORK_INFO.WIFI == getNetworkInfo(context)))
                        {
                            isConnected = true;
                            break;
                        }

                        await Task.Delay(1000);
                    }
                }
            }

            return isConnected;
        }

        public async Task<bool> connectMobile(Context context)
        {
            // Only turns Wi-Fi off and then waits; it does not enable mobile data itself.
            setWifiState(context, false);

            bool isConnected = false;

            var cm = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
            int timeOut = 15;
            for (int i = 0; i < timeOut; i++)
            {
                if ((true == cm.ActiveNetworkInfo?.IsConnected) && (NETWORK_INFO.MOBILE == getNetworkInfo(context)))
                {
                    isConnected = true;
                    break;
                }

                await Task.Delay(1000);
            }

            return isConnected;
        }


        public string getNetworkKey(Context context, string ssid)
        {
            var prefs = context.GetSharedPreferences(PREFS_NETWORK_PASSWORD, FileCreationMode.Private);

            // Returns null, not an empty string, when no password is stored for the SSID.
            return prefs.GetString(ssid, null);
        }

        public void storeNetworkKey(Context context, string ssid, string password)
        {
            var prefs = context.GetSharedPreferences(PREFS_NETWORK_PASSWORD, FileCreationMode.Private);
            var editor = prefs.Edit();
            // The password is stored as given under the SSID key; storing again for the same SSID
            // overwrites it.
            editor.PutString(ssid, password);
            editor.Commit();
        }

        public void removeNetworkKey(Context context, string ssid)
        {
            var prefs = context.GetSharedPreferences(PREFS_NETWORK_PASSWORD, FileCreationMode.Private);
            var editor = prefs.Edit();
            // Removing an SSID that has no stored password leaves the file unchanged.
            editor.Remove(ssid);
            editor.Commit();
        }
    }
}
