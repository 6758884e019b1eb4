using System;
using System.Collections.Generic;

namespace FlashAirClient
{
    /// <summary>
    /// The card's config.cgi: the values set here are sent together by Submit.
    /// </summary>
    public class Config : CgiHost
    {
        internal Config(string baseUrl)
            : base(baseUrl + "config.cgi")
        {
        }

        public string NetworkSSID { get; set; }

        public string NetworkPassword { get; set; }

        public TimeSpan DeviceTimeout { get; set; }

        /// <summary>
        /// Sends the values with the master code; true when the card answers SUCCESS.
        /// </summary>
        public bool Submit(string masterCode)
        {
            var qs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("MASTERCODE", masterCode),
                new KeyValuePair<string, string>("APPSSID", NetworkSSID),
                new KeyValuePair<string, string>("APPNETWORKKEY", NetworkPassword),
                new KeyValuePair<string, string>("APPAUTOTIME", ((long)DeviceTimeout.TotalMilliseconds).ToString()),
            };
            return Get<string>(qs).Trim() == "SUCCESS";
        }
    }
}
