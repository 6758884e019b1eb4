/*
 * Holds an IP address, an info text and a last-modified time, with string constants spelling those
 * three property names in camelCase.
 */
using System;

namespace OTDR_Data_Transporter.Droid
{
    public class LocalNetworkData
    {
        public const string LOCAL_NETWORK_ID_IPADDR = "ipAddr";
        public const string LOCAL_NETWORK_ID_INFO = "info";
        public const string LOCAL_NETWORK_ID_LAST_MODIFIED = "lastModified";

        public string IpAddr
        {
            get;
            set;
        }
        public string Info
        {
            get;
            set;
        }
        /// <summary>
        /// Left unset, this is DateTime.MinValue, because DateTime is a value type.
        /// </summary>
        public DateTime LastModified
        {
            get;
            set;
        }
    }
}
