using System.Linq;
using System.Net.Http;

namespace FlashAirClient
{
    /// <summary>
    /// Values 1 to 8 follow the Exif Orientation tag, so a raw tag value can be cast directly.
    /// </summary>
    public enum ExifOientation : int
    {
        Normal1Px = 1,
        Reverse2P = 2,
        R180Easyow3Px = 3,
        R180ReverseyLeftRight4Px = 4,
        Left5R90Right5R270Px = 5,
        Right6R90Px = 6,
        Left7R90ReverseUpper7R270Px = 7,
        Left8R270Px = 8,
    }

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
}
