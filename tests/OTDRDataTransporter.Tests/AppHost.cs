using System;
using System.Collections.Generic;
using System.IO;
using Android.Host;
using FlashAirCard;
using Xunit;

namespace OTDRDataTransporter.Tests
{
    /// <summary>
    /// The app in the host stand-in, on a device whose proxy reaches a card stand-in on a free port
    /// serving a temp folder; the phone's data folder is a temp folder too.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        public string CardRoot { get; } = CardFixture.TempDir("appcard");
        public CardServer Card { get; }
        public DeviceSettings Settings { get; }
        public AndroidHost Host { get; }

        public AppHost(string connectedSsid = "flashair_standin", bool wifiEnabled = true)
        {
            Card = new CardServer(CardRoot);
            Card.Start();
            Settings = new DeviceSettings
            {
                Proxy = Card.ProxyUrl,
                WifiEnabled = wifiEnabled,
                MobileData = true,
                ConnectedSsid = connectedSsid,
                AccessPoints = new List<AccessPointSettings>
                {
                    new AccessPointSettings { Ssid = "flashair_standin", Bssid = "b8:6b:23:00:00:01", Password = "12345678", Address = "127.0.0.1" },
                    new AccessPointSettings { Ssid = "tester_ap", Bssid = "ac:3f:a4:00:00:01", Password = "abcdefgh", Address = "127.0.0.1" },
                    new AccessPointSettings { Ssid = "office", Bssid = "10:20:30:00:00:01", Password = "officepass", Address = "127.0.0.3" },
                },
                Screen = new ScreenSettings { WidthPixels = 1080, HeightPixels = 1920, Density = 3.0f },
                DataDir = CardFixture.TempDir("phone"),
            };
            Host = new AndroidHost(typeof(OTDR_Data_Transporter.Droid.MainActivity).Assembly, new Device(Settings));
        }

        /// <summary>Runs host commands as typed at the launcher; returns the screen after the last one.</summary>
        public string Do(params string[] commands)
        {
            string screen = null;
            foreach (string command in commands) screen = Host.Execute(command);
            Assert.Empty(Host.Crashes);
            return screen;
        }

        public string CardFile(string path, byte[] bytes)
        {
            string file = Path.Combine(CardRoot, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
            return file;
        }

        public void Dispose()
        {
            Host.Dispose();
            Card.Dispose();
        }
    }
}
