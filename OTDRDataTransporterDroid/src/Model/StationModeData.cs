/*
 * Keeps connection data in a private SharedPreferences file. That data is a JSON list of recent
 * addresses, each with info text and a timestamp, plus the last tried address and info under
 * separate keys. History reads return the list newest first, capped at ten entries. History writes
 * rewrite the whole list. The class also probes an address with a blocking HTTP GET to its cgi-bin
 * command.cgi. A non-empty reply turns the address into a base URL for callers.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using Android.Runtime;
using System.IO;

namespace OTDR_Data_Transporter.Droid.Model
{
    public class StationModeData
    {
        private const string LOCAL_NETWORK_PREFS_NAME = "LocalNetwork"; 
        private const string LOCAL_NETWORK_PREFS_ID_LAST_IPADDR = "LastIpAddr";
        private const string LOCAL_NETWORK_PREFS_ID_LAST_INFO = "LastInfo";
        private const string LOCAL_NETWORK_PREFS_ID_CONNECT_HISTORY = "ConnectHistory";

        /// <summary>
        /// The cap is applied on read. A write can store an eleventh entry, and the next read drops
        /// the oldest one.
        /// </summary>
        private const int LOCAL_NETWORK_HISTORY_MAX = 10;

        /// <summary>
        /// 接続履歴取得(Dictionary: 「IPアドレス、情報、最終更新日時」)
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public List<IDictionary<string, Object>> ReadConnectHistoryDictionary(Context context)
        {
            // Each entry becomes a Java-backed JavaDictionary with keys ipAddr, info and
            // lastModified, in the same newest-first order.
            var list = ReadConnectHistoryList(context);
            var returnList = new List<IDictionary<string, Object>>();
            foreach (var item in list)
            {
                var dict = new JavaDictionary<string, Object>();
                dict.Add("ipAddr", item.IpAddr);
                dict.Add("info", item.Info);
                dict.Add("lastModified", item.LastModified);
                returnList.Add(dict);
            }
            return returnList;
        }

        private List<LocalNetworkData> ReadConnectHistoryList(Context context)
        {
            List<LocalNetworkData> returnList = new List<LocalNetworkData>();
            var prefs = context.GetSharedPreferences(LOCAL_NETWORK_PREFS_NAME, FileCreationMode.Private);

            // A missing key or an empty string yields an empty list.
            var text = prefs.GetString(LOCAL_NETWORK_PREFS_ID_CONNECT_HISTORY, "");
            if (string.IsNullOrEmpty(text) == false)
            {
                try
                {
                    // Malformed JSON throws and yields an empty list. So does the JSON text null:
                    // DeserializeObject returns null, and OrderByDescending then throws inside the
                    // try.
                    var list = JsonConvert.DeserializeObject<List<LocalNetworkData>>(text);
                    returnList = list.OrderByDescending(d => d.LastModified).Take(LOCAL_NETWORK_HISTORY_MAX).ToList();
                }
                catch (Exception)
                {
                    returnList = new List<LocalNetworkData>();
                }
            }

            return returnList;
        }


        /// <summary>
        /// ローカルネットワーク履歴書き込み
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ipAddr"></param>
        /// <param name="info"></param>
        /// <returns>書き込みできたか否か</returns>
        public bool WriteConnectHistoryOneData(Context context, string ipAddr, string info)
        {
            var list = ReadConnectHistoryList(context);

            // Matching uses exact, case-sensitive string equality. A match is updated in place,
            // and its new timestamp moves it to the front on the next read.
            var item = list.Where(d => d.IpAddr.Equals(ipAddr)).FirstOrDefault();


            if (item != null)
            {
                item.Info = info;
                // DateTime.Now is local time; ordering on read relies on these timestamps.
                item.LastModified = DateTime.Now;
            }
            else
            {
                list.Add(new LocalNetworkData() {
                    IpAddr = ipAddr,
                    Info = info,
                    LastModified = DateTime.Now
                });
            }

            // The result only tells whether serialization or the preferences write threw; Commit's
            // own return value is not examined.
            try
            {
                var text = JsonConvert.SerializeObject(list);

                var prefs = context.GetSharedPreferences(LOCAL_NETWORK_PREFS_NAME, FileCreationMode.Private);
                var editor = prefs.Edit();
                editor.PutString(LOCAL_NETWORK_PREFS_ID_CONNECT_HISTORY, text);
                editor.Commit();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ローカルネットワーク試行履歴書き込み
        /// </summary>
        /// <param name="context"></param>
        /// <param name="lastIpAddr"></param>
        /// <param name="lastInfo"></param>
        public void WriteLastTryConnectData(Context context, string lastIpAddr, string lastInfo)
        {
            var prefs = context.GetSharedPreferences(LOCAL_NETWORK_PREFS_NAME, FileCreationMode.Private);
            // Both last-try values go into one commit and are kept apart from the history list.
            var editor = prefs.Edit();
            editor.PutString(LOCAL_NETWORK_PREFS_ID_LAST_IPADDR, lastIpAddr);
            editor.PutString(LOCAL_NETWORK_PREFS_ID_LAST_INFO, lastInfo);
            
            editor.Commit();
        }

        /// <summary>
        /// ローカルネットワーク試行履歴読み込み
        /// </summary>
        /// <param name="context"></param>
        /// <param name="lastIpAddr"></param>
        /// <param name="lastInfo"></param>
        public void ReadLastTryConnectData(Context context, out string lastIpAddr, out string lastInfo)
        {
            var prefs = context.GetSharedPreferences(LOCAL_NETWORK_PREFS_NAME, FileCreationMode.Private);
            // Each value is an empty string if it was never written.
            lastIpAddr = prefs.GetString(LOCAL_NETWORK_PREFS_ID_LAST_IPADDR, "");
            lastInfo = prefs.GetString(LOCAL_NETWORK_PREFS_ID_LAST_INFO, "");
        }

        /// <summary>
        /// 該当ipアドレスにcommand.cgiで応答取得できるかの判定
        /// </summary>
        /// <param name="checkUrl"></param>
        /// <returns></returns>
        public bool CheckExistAQXXXXUrl(string checkUrl)
        {
            // Path.Combine adds no separator when the base already ends in "/", as the cgi-bin URL
            // from TryCreateAQXXXXUrl does. The result is that base followed by command.cgi and
            // its query.
            checkUrl = Path.Combine(checkUrl, "command.cgi?op=104");
            // Result blocks until the request finishes; any non-empty body counts as a reply.
            // Failures surface as exceptions to the caller.
            return (string.IsNullOrEmpty(HttpConnection.Get(checkUrl).Result) == false);
        }

        /// <summary>
        /// AQ1210ping応答実施判定
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns>( 応答いただけたか否か, 想定url)</returns>
        public async Task<(bool, string)> TryCreateAQXXXXUrl(string ipAddr)
        {
            bool ret = false;
            string accessPointUrl = "";

            // A string that does not parse as an IP address returns (false, "") without any
            // request.
            if (IPAddress.TryParse(ipAddr, out IPAddress ip))  // 入力形式が正しい判定
            {
                // Runs the blocking probe on the thread pool and turns any exception into false.
                await Task.Run(() =>
                {
                    try
                    {
                        ret = TryCreateAQXXXXUrl(ipAddr, ref accessPointUrl);
                    }
                    catch (Exception)
                    {
                        ret = false;
                    }
                });
            }

            // The URL is non-empty only when the probe got a reply.
            return (ret, accessPointUrl);
        }

        /// <summary>
        /// AQ1210ping応答実施判定
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <param name="accessPointUrl"></param>
        /// <returns></returns>
        public bool TryCreateAQXXXXUrl(string ipAddr, ref string accessPointUrl)
        {
            // Synchronous form. accessPointUrl is left unchanged on failure, and, unlike the async
            // overload, exceptions from the probe reach the caller.
            bool ret = false;

            string url = "http://" + ipAddr + "/cgi-bin/";
            if (CheckExistAQXXXXUrl(url))
            {
                ret = true;
                accessPointUrl = url;
            }
            return ret;
        }
    }
}
