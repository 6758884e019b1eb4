using System;

namespace FlashAirClient
{
    /// <summary>
    /// One entry of the card's file list.
    /// </summary>
    public class FileInfo
    {
        /// <summary>
        /// The folder that holds the entry.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// The entry's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// FAT attributes of the entry.
        /// </summary>
        public FileAttribute Attributes { get; set; }

        /// <summary>
        /// Time stamp, from the FAT date ((year - 1980) &lt;&lt; 9 | month &lt;&lt; 5 | day) and the FAT time
        /// (hour &lt;&lt; 11 | minute &lt;&lt; 5 | second / 2).
        /// </summary>
        public DateTime Time { get; set; }

        internal static DateTime FromFatDateTime(int date, int time)
        {
            return new DateTime(1980 + (date >> 9), (date >> 5) & 0x0F, date & 0x1F, time >> 11, (time >> 5) & 0x3F, (time & 0x1F) * 2);
        }
    }
}
