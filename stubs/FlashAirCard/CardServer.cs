// Stand-in of the Wi-Fi memory card ("FlashAir"-style CGI) and of the fibre tester's CGI:
// an HttpListener that clients reach as an HTTP proxy on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FlashAirCard
{
    public class CardServer : IDisposable
    {
        readonly string root;
        readonly HashSet<string> hosts;
        readonly object gate = new object();
        HttpListener listener;
        Thread loop;

        public string Ssid { get; set; } = "flashair_standin";
        public string Password { get; set; } = "12345678";
        public int TimeoutMs { get; set; } = 300000;
        public string MasterCode { get; set; } = "0123456789ab";
        public int Port { get; private set; }
        public string Root => root;
        public string ProxyUrl => "http://127.0.0.1:" + Port;

        public CardServer(string root, int port = 0, string hosts = "flashair,127.0.0.1")
        {
            this.root = Path.GetFullPath(root);
            this.hosts = new HashSet<string>((hosts ?? "").Split(',').Select(h => h.Trim()).Where(h => h.Length > 0),
                StringComparer.OrdinalIgnoreCase);
            Port = port != 0 ? port : FreePort();
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int p = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return p;
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + Port + "/");
            listener.Start();
            loop = new Thread(Loop) { IsBackground = true, Name = "CardServer" };
            loop.Start();
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { if (listener == null || !listener.IsListening) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        public void Dispose()
        {
            var l = listener;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch { }
        }

        void Serve(HttpListenerContext ctx)
        {
            try { Handle(ctx); }
            catch (Exception e)
            {
                try { Reply(ctx.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch { }
            }
        }

        static void Reply(HttpListenerResponse resp, int status, string type, byte[] body)
        {
            resp.StatusCode = status;
            resp.ContentType = type;
            resp.ContentLength64 = body.Length;
            resp.OutputStream.Write(body, 0, body.Length);
            resp.OutputStream.Close();
        }

        static void Text(HttpListenerResponse resp, int status, string text) =>
            Reply(resp, status, "text/plain", Encoding.UTF8.GetBytes(text));

        void Handle(HttpListenerContext ctx)
        {
            // Proxy requests arrive in absolute form ("http://flashair/x?y"); split host, path and query ourselves.
            string raw = ctx.Request.RawUrl ?? "/";
            string host = ctx.Request.Url?.Host ?? "";
            int schemeEnd = raw.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd >= 0 && schemeEnd < raw.IndexOfAny(new[] { '/', '?' }))
            {
                string rest = raw.Substring(schemeEnd + 3);
                int slash = rest.IndexOfAny(new[] { '/', '?' });
                string authority = slash < 0 ? rest : rest.Substring(0, slash);
                raw = slash < 0 ? "/" : rest.Substring(slash);
                host = authority.StartsWith("[") ? authority : authority.Split(':')[0];
            }
            else if (!string.IsNullOrEmpty(ctx.Request.UserHostName))
                host = ctx.Request.UserHostName.StartsWith("[") ? ctx.Request.UserHostName : ctx.Request.UserHostName.Split(':')[0];

            // A name outside the host list gets 404 here, while the card itself answers under any
            // host name it is reached by.
            if (!hosts.Contains(host)) { Text(ctx.Response, 404, "unknown host " + host); return; }

            int q = raw.IndexOf('?');
            string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
            var args = ParseQuery(q < 0 ? "" : raw.Substring(q + 1));
            string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string last = segments.Length == 0 ? "" : segments[segments.Length - 1].ToLowerInvariant();

            if (last == "command.cgi") Command(ctx.Response, args);
            else if (last == "config.cgi") Config(ctx.Response, args);
            else if (last == "filedownload.cgi") SendFile(ctx.Response, Get(args, "file") ?? "");
            else SendFile(ctx.Response, path);
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                d[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return d;
        }

        static string Get(Dictionary<string, string> d, string key) => d.TryGetValue(key, out string v) ? v : null;

        // Maps a card path ("/DCIM//a.sor") under the root; null when it would leave the root.
        string Local(string cardPath)
        {
            string[] parts = cardPath.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".." || p == ".")) return null;
            string full = Path.GetFullPath(Path.Combine(new[] { root }.Concat(parts).ToArray()));
            return full == root || full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)
                ? full : null;
        }

        void Command(HttpListenerResponse resp, Dictionary<string, string> args)
        {
            switch (Get(args, "op"))
            {
                case "100": Text(resp, 200, FileList(Get(args, "DIR") ?? "/")); break;
                case "104": lock (gate) Text(resp, 200, Ssid); break;
                case "105": lock (gate) Text(resp, 200, Password); break;
                case "111": lock (gate) Text(resp, 200, TimeoutMs.ToString()); break;
                default: Text(resp, 400, "unsupported op"); break;
            }
        }

        string FileList(string dir)
        {
            var sb = new StringBuilder("WLANSD_FILELIST");
            string local = Local(dir);
            if (local == null || !Directory.Exists(local)) return sb.ToString();
            // Entries are sorted by name here, while the card lists them in the order its
            // directory holds them.
            var entries = new DirectoryInfo(local).GetFileSystemInfos().OrderBy(e => e.Name, StringComparer.Ordinal);
            foreach (var e in entries)
            {
                bool isDir = e is DirectoryInfo;
                DateTime t = e.LastWriteTime;
                int date = ((t.Year - 1980) << 9) | (t.Month << 5) | t.Day;
                int time = (t.Hour << 11) | (t.Minute << 5) | (t.Second / 2);
                long size = isDir ? 0 : ((System.IO.FileInfo)e).Length;
                // Only 16 for folders and 32 for files is sent, whereas the card sends each
                // entry's own FAT attribute byte, so read-only, hidden or system bits never show
                // here.
                sb.Append("\r\n").Append(dir).Append(',').Append(e.Name).Append(',').Append(size)
                  .Append(',').Append(isDir ? 16 : 32).Append(',').Append(date).Append(',').Append(time);
            }
            return sb.ToString();
        }

        void Config(HttpListenerResponse resp, Dictionary<string, string> args)
        {
            lock (gate)
            {
                int timeout = TimeoutMs;
                string t = Get(args, "APPAUTOTIME");
                if (Get(args, "MASTERCODE") != MasterCode || (t != null && !int.TryParse(t, out timeout)))
                {
                    Text(resp, 200, "ERROR");
                    return;
                }
                Ssid = Get(args, "APPSSID") ?? Ssid;
                Password = Get(args, "APPNETWORKKEY") ?? Password;
                TimeoutMs = timeout;
            }
            Text(resp, 200, "SUCCESS");
        }

        void SendFile(HttpListenerResponse resp, string cardPath)
        {
            string local = Local(cardPath);
            if (local == null || !File.Exists(local)) { Text(resp, 404, "not found"); return; }
            Reply(resp, 200, "application/octet-stream", File.ReadAllBytes(local));
        }
    }
}
