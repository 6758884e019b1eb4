using System.Linq;
using System.Net.Http;

namespace FlashAirClient
{
    /// <summary>
    /// Exif 情報
    /// </summary>
    public class ExifInfo
    {
        /// <summary>
        /// Width of Jpeg file.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height of Jpeg file.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Get orientation from Exif.
        /// </summary>
        public ExifOientation Orientation { get; set; }
    }

    /// <summary>
    /// The card's upload.cgi.
    /// </summary>
    public class Upload : CgiHost
    {
        internal Upload(string baseUrl)
            : base(baseUrl + "upload.cgi")
        {
        }
    }
}
