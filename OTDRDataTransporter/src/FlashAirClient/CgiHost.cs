using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace FlashAirClient
{
    /// <summary>
    /// CGIサービスを実装するためのクラスです。
    /// </summary>
    public abstract class CgiHost
    {
        public string BaseUrl;

        public int timeOut { get; set; }
        
        /// <summary>
        /// The constructor is internal, so only types in this assembly can derive from this class.
        /// </summary>
        internal CgiHost(string path)
        {
            BaseUrl = path;
        }

        /// <summary>
        /// 指定された URI に対して
        /// HTTP GET 要求をサイト送信し、HTTP 応答を返します。
        /// </summary>
        /// <param name="url">HTTP GET を送信するための URL。</param>
        /// <returns>返された HTTP 応答データ。</returns>
        protected HttpResponseMessage GetResponse(string url)
        {
            using (var client = new HttpClient())
            {
                // timeOut is in milliseconds and must be positive, because HttpClient rejects a zero
                // timeout; FlashAir sets it before handing out an instance.
                client.Timeout = TimeSpan.FromMilliseconds(timeOut);
                // Blocks the calling thread until the whole response is read or the timeout
                // expires, so the content outlives the client.
                return client.GetAsync(url).Result;
            }
        }

        /// <summary>
        /// 指定された URL に対して
        /// HTTP GET 要求をサイト送信し、応答が返す値を<typeparamref name="TResult" />型に変換して返します。
        /// </summary>
        /// <typeparam name="TResult">応答が返す値を変換する型。<typeparamref name="TResult" />に<see cref="string" />が指定された場合、
        /// 応答にヘッダーが含まれている場合は','区切りで返します。</typeparam>
        /// <param name="url">HTTP GET を送信するための URL。</param>
        /// <returns>返された HTTP 応答データ。</returns>
        protected TResult Get<TResult>(string url)
        {
            var response = GetResponse(url);
            if (typeof (TResult) == typeof (Stream))
            {
                // A Stream result is returned unread, so the caller owns reading and closing it.
                return (TResult)(object)response.Content.ReadAsStreamAsync().Result; 
            }
            else
            {
                // The body text is converted with the current culture, so TResult must be
                // convertible from string; for example, an int TResult turns "123" into 123.
                return (TResult)Convert.ChangeType(response.Content.ReadAsStringAsync().Result, typeof(TResult), null);
            }
        }

        protected TResult Get<TResult>(IEnumerable<KeyValuePair<string, string>> qs)
        {
            // Each pair is appended in order, for example {a=1, b=x} gives BaseUrl + "?a=1&b=x";
            // an empty sequence sends BaseUrl unchanged.
            string url = BaseUrl;
            string separator = "?";
            foreach (var item in qs)
            {
                url += separator;
                url += Uri.EscapeDataString(item.Key) + "=" + Uri.EscapeDataString(item.Value);
                separator = "&";
            }

            return Get<TResult>(url);
        }
    }
}
