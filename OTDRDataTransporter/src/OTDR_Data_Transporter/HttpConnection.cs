/*
 * Performs an HTTP GET with a 5-second timeout and returns the body text only when the status is
 * exactly 200. Any other status, including other 2xx codes, and any exception give "".
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace OTDR_Data_Transporter
{
    public static class HttpConnection
    {
        public static async Task<string> Get(string url)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                try
                {
                    client.Timeout = TimeSpan.FromMilliseconds(5000);

                    var response = await client.GetAsync(url).ConfigureAwait(false);
                    if (response.StatusCode == HttpStatusCode.OK)
                        return response.Content.ReadAsStringAsync().Result;
                    else
                        return "";
                }
                catch (Exception e)
                {
                    return "";
                }
            }


        }
    }
}
