using System;
using System.Collections.Generic;

namespace FlashAirClient
{
    /// <summary>
    /// The card's command.cgi: file list and network settings.
    /// </summary>
    public class Command : CgiHost
    {
        internal Command(string baseUrl)
            : base(baseUrl + "command.cgi")
        {
        }

        /// <summary>
        /// Lists the entries of a folder (op=100). Each line after the WLANSD_FILELIST header is
        /// "dir,name,size,attribute,date,time".
        /// </summary>
        public List<FileInfo> FileList(string dir)
        {
            var text = Get<string>(new[] { Op(100), new KeyValuePair<string, string>("DIR", dir) });
            var list = new List<FileInfo>();
            foreach (var line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var cols = line.Split(',');
                if (line == "WLANSD_FILELIST" || cols.Length < 6)
                {
                    continue;
                }
                // A name holding commas keeps them: the last four columns are fixed.
                int n = cols.Length;
                list.Add(new FileInfo
                {
                    Directory = cols[0],
                    Name = string.Join(",", cols, 1, n - 5),
                    Attributes = (FileAttribute)int.Parse(cols[n - 3]),
                    Time = FileInfo.FromFatDateTime(int.Parse(cols[n - 2]), int.Parse(cols[n - 1])),
                });
            }
            return list;
        }

        /// <summary>
        /// The card's SSID (op=104).
        /// </summary>
        public string NetworkSSID
        {
            get { return Get<string>(new[] { Op(104) }).Trim(); }
        }

        /// <summary>
        /// The card's network password (op=105).
        /// </summary>
        public string NetworkPassword
        {
            get { return Get<string>(new[] { Op(105) }).Trim(); }
        }

        /// <summary>
        /// The card's Wi-Fi timeout (op=111, milliseconds).
        /// </summary>
        public TimeSpan DeviceTimeout
        {
            get { return TimeSpan.FromMilliseconds(long.Parse(Get<string>(new[] { Op(111) }).Trim())); }
        }

        static KeyValuePair<string, string> Op(int op)
        {
            return new KeyValuePair<string, string>("op", op.ToString());
        }
    }
}
