// Stand-in of the Wi-Fi memory card ("FlashAir"-style CGI) and of the fibre tester's CGI:
// command line entry point; see CardServer for the HTTP side.
using System;
using System.Threading;

namespace FlashAirCard
{
    static class Program
    {
        static int Main(string[] args)
        {
            string root = null, hosts = "flashair,127.0.0.1";
            int port = 8080;
            string ssid = null, password = null, timeout = null, master = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--root": root = value; i++; break;
                    case "--port": port = int.Parse(value); i++; break;
                    case "--hosts": hosts = value; i++; break;
                    case "--ssid": ssid = value; i++; break;
                    case "--password": password = value; i++; break;
                    case "--timeout": timeout = value; i++; break;
                    case "--mastercode": master = value; i++; break;
                    default:
                        Console.Error.WriteLine("unknown argument " + args[i]);
                        return 2;
                }
            }
            if (root == null)
            {
                Console.Error.WriteLine("usage: FlashAirCard --root DIR [--port 8080] [--hosts flashair,127.0.0.1]"
                    + " [--ssid S --password P --timeout MS --mastercode M]");
                return 2;
            }
            var server = new CardServer(root, port, hosts);
            if (ssid != null) server.Ssid = ssid;
            if (password != null) server.Password = password;
            if (timeout != null) server.TimeoutMs = int.Parse(timeout);
            if (master != null) server.MasterCode = master;
            server.Start();
            Console.WriteLine("FlashAir stand-in listening on http://+:" + server.Port + "/ (proxy " + server.ProxyUrl
                + ") for hosts " + hosts + ", serving " + server.Root + "; ssid=" + server.Ssid + " password=" + server.Password
                + " timeout=" + server.TimeoutMs + " mastercode=" + server.MasterCode);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
