namespace FlashAirClient
{
    /// <summary>
    /// The card's thumbnail.cgi.
    /// </summary>
    public class Thumbnail : CgiHost
    {
        internal Thumbnail(string baseUrl)
            : base(baseUrl + "thumbnail.cgi")
        {
        }
    }
}
