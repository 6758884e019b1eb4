using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Host;
using Android.Net.Wifi;
using Android.Views;
using FlashAirCard;
using OTDR_Data_Transporter.Droid;
using OTDR_Data_Transporter.Droid.Model;
using Xunit;

namespace OTDRDataTransporter.Tests
{
    /// <summary>The main screen's jobs, run as a user runs them through MainActivity.</summary>
    [Collection("card")]
    public class MainScreenTests
    {
        static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1 }, Pdf = { 0x25, 0x50, 0x44, 0x46 };

        /// <summary>The line of the screen showing the text "text" (a list row).</summary>
        static string Line(string screen, string text) => screen.Split('\n').FirstOrDefault(l => l.Contains("\"" + text + "\"")) ?? "";

        /// <summary>The next start of the app on the same phone (same data folder), the earlier host closed.</summary>
        static AndroidHost Restart(AppHost app)
        {
            app.Host.Dispose();
            var host = new AndroidHost(typeof(MainActivity).Assembly, new Device(app.Settings));
            host.Start();
            return host;
        }

        static WifiManager Wifi(AndroidHost host) => (WifiManager)host.Device.GetSystemService("wifi");

        static T OnUi<T>(AndroidHost host, Func<Android.App.Activity, T> f) => host.Run(() => f(host.CurrentActivity));

        // Permissions are requested, then the device of the joined access point is found at its own address
        // (the card as "flashair", the tester at the DHCP server address, an unknown vendor there once op=104
        // answers), the title names it and its root is listed.
        [Theory]
        [InlineData("flashair_standin", "flashair", "FlashAir connected")]
        [InlineData("tester_ap", "127.0.0.1", "AQ1000 connected")]
        [InlineData("office", "127.0.0.3", "AQ1210 connected")]
        public void StartListsTheCardsRoot(string ssid, string answeringHost, string title)
        {
            using (var app = new AppHost(ssid))
            using (var card = new CardServer(app.CardRoot, 0, answeringHost))
            {
                card.Start();
                app.Settings.Proxy = card.ProxyUrl;
                app.CardFile("DCIM/trace1.sor", new byte[] { 1 });
                app.CardFile("top.pdf", new byte[] { 2 });

                app.Host.Start();
                string screen = app.Host.Screen();

                Assert.StartsWith("== MainActivity \"" + title + "\"", screen);
                Assert.Contains("\"DCIM\"", screen);
                Assert.Contains("\"top.pdf\"", screen);
                foreach (string p in new[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.AccessCoarseLocation })
                    Assert.Equal(Permission.Granted, OnUi(app.Host, a => a.CheckSelfPermission(p)));
            }
        }

        // Nothing found -> Wi-Fi setting screen and the card/tester SSID list. Station mode then uses the
        // last tried IP: on Reload with Wi-Fi off, and at the next start when the unknown vendor's probe fails.
        [Fact]
        public void StationModeUsesTheLastTriedIp()
        {
            using (var app = new AppHost("office"))   // the card answers 127.0.0.1 only: the probe of 127.0.0.3 fails
            {
                app.CardFile("a.pdf", Pdf);
                app.Host.Start();
                string screen = app.Host.Screen();
                Assert.Contains("#toolbar_title \"Wi-Fi settings\"", screen);
                Assert.Contains("== dialog \"Select Wi-Fi network\"  [Refresh] [Cancel] [Change target]", screen);
                Assert.Contains("\"flashair_standin\"", screen);
                Assert.DoesNotContain("\"office\"", screen);

                OnUi(app.Host, a => { new StationModeData().WriteLastTryConnectData(a, "127.0.0.1", ""); return 0; });
                app.Host.Execute("tap Cancel");
                Wifi(app.Host).SetWifiEnabled(false);
                screen = app.Host.Execute("menu Reload");
                Assert.StartsWith("== MainActivity \"AQ1210 connected\"", screen);
                Assert.Contains("\"a.pdf\"", screen);

                using (AndroidHost next = Restart(app))
                {
                    screen = next.Screen();
                    Assert.StartsWith("== MainActivity \"AQ1210 connected\"", screen);
                    Assert.Contains("\"a.pdf\"", screen);
                }
            }
        }

        // With Wi-Fi off nothing is found; the list is rescanned on Refresh, the password dialog allows OK
        // from 8 characters, the card is joined, and the next start joins it again without asking.
        [Fact]
        public void WifiPickJoinsTheCardAndTheNextStartReusesThePassword()
        {
            using (var app = new AppHost(wifiEnabled: false))
            {
                app.CardFile("DCIM/a.jpg", Jpeg);
                app.Host.Start();
                Assert.Contains("\"tester_ap\"", app.Host.Screen());

                app.Settings.AccessPoints.RemoveAll(ap => ap.Ssid == "tester_ap");   // out of range
                string screen = app.Host.Execute("tap Refresh");
                Assert.Contains("== dialog \"Select Wi-Fi network\"", screen);
                Assert.DoesNotContain("tester_ap", screen);

                screen = app.Host.Execute("tap flashair_standin");
                Assert.Contains("== dialog \"Enter password\": \"SSID : flashair_standin\"  [OK] [disabled] [Cancel]", screen);
                Assert.Contains("[OK] [disabled]", app.Host.Execute("type password 1234567"));
                Assert.Contains("[OK] [Cancel]", app.Host.Execute("type password 12345678"));
                screen = app.Host.Execute("tap OK");
                Assert.StartsWith("== MainActivity \"FlashAir connected\"", screen);
                Assert.Contains("\"DCIM\"", screen);

                app.Settings.WifiEnabled = true;
                app.Settings.ConnectedSsid = null;   // Wi-Fi on, not joined
                using (AndroidHost next = Restart(app))
                {
                    screen = next.Screen();
                    Assert.StartsWith("== MainActivity \"FlashAir connected\"", screen);
                    Assert.DoesNotContain("== dialog", screen);
                    Assert.Equal("b8:6b:23:00:00:01", Wifi(next).ConnectionInfo.BSSID);
                }
            }
        }

        // A wrong password (the app polls the join for 15 s) -> the error, then the list; it is not kept.
        [Fact]
        public void WrongPasswordShowsTheErrorThenTheListAgain()
        {
            using (var app = new AppHost(wifiEnabled: false))
            {
                app.Host.Start();
                app.Host.Execute("tap tester_ap");
                app.Host.Execute("type password wrongpass");
                string screen = app.Host.Execute("tap OK");
                Assert.Contains("== dialog \"Error\": \"The network is not connected.\"", screen);
                Assert.Contains("== dialog \"Select Wi-Fi network\"", app.Host.Execute("tap OK"));
                Assert.Contains("== dialog \"Enter password\": \"SSID : tester_ap\"", app.Host.Execute("tap tester_ap"));
            }
        }

        // The list's "Change target" opens the local-network dialog; a failed search shows the error and the
        // dialog again with the tried IP; a good one lists the tester and keeps the IP as a history row to tap.
        [Fact]
        public void StationModeSearchesTheTypedIpAndKeepsItInTheHistory()
        {
            using (var app = new AppHost(wifiEnabled: false))
            {
                app.CardFile("b.sor", new byte[] { 1 });
                app.Host.Start();
                app.Host.Execute("tap Change target");
                app.Host.Execute("type #edittext_ipAddr 127.0.0.9");   // nothing answers there
                Assert.Contains("== dialog \"Error\"", app.Host.Execute("tap Connect"));
                string screen = app.Host.Execute("tap OK");
                Assert.Contains("#edittext_ipAddr edit \"127.0.0.9\"", screen);
                Assert.Contains("#listView (empty)", screen);

                app.Host.Execute("type #edittext_ipAddr 127.0.0.1");
                screen = app.Host.Execute("tap Connect");
                Assert.StartsWith("== MainActivity \"AQ1210 connected\"", screen);
                Assert.Contains("\"b.sor\"", screen);

                app.Host.Execute("menu Change network");
                screen = app.Host.Execute("tap Change target");
                Assert.Contains("[0] #text1 \"127.0.0.1\"", screen);
                app.CardFile("c.sor", new byte[] { 1 });
                screen = app.Host.Execute("tap #text1");   // the history row
                Assert.DoesNotContain("== dialog", screen);
                Assert.Contains("\"c.sor\"", screen);
            }
        }

        // The history holds one row per IP, newest first, 10 shown; text that is no IP fails without a probe.
        [Fact]
        public void StationModeHistoryShowsTheTenNewestOncePerIp()
        {
            using (var app = new AppHost(wifiEnabled: false))
            {
                app.Host.Start();
                OnUi(app.Host, a =>
                {
                    var data = new StationModeData();
                    for (int i = 0; i <= 10; i++) data.WriteConnectHistoryOneData(a, "10.0.0." + i, "");
                    return data.WriteConnectHistoryOneData(a, "10.0.0.1", "again");
                });
                string screen = app.Host.Execute("tap Change target");
                List<string> rows = screen.Split('\n').Where(l => l.Contains("#text1")).ToList();
                Assert.Equal(10, rows.Count);
                Assert.Contains("\"10.0.0.1\"  #text2 \"again\"", rows[0]);
                Assert.Contains("\"10.0.0.10\"", rows[1]);
                Assert.Contains("\"10.0.0.2\"", rows[9]);
                Assert.DoesNotContain("\"10.0.0.0\"", screen);

                app.Host.Execute("type #edittext_ipAddr no-ip");
                Assert.Contains("== dialog \"Error\"", app.Host.Execute("tap Connect"));
            }
        }

        /// <summary>Records the icon each options item gets.</summary>
        sealed class IconMenu : IMenu
        {
            public readonly Dictionary<string, int> Icons = new Dictionary<string, int>();
            sealed class Item : IMenuItem
            {
                public IconMenu Menu; public int ItemId { get; set; } public string Title { get; set; } public bool IsVisible => true;
                public IMenuItem SetIcon(int iconRes) { Menu.Icons[Title] = iconRes; return this; }
                public IMenuItem SetVisible(bool visible) => this;
                public void SetShowAsAction(ShowAsAction actionEnum) { }
            }
            public IMenuItem Add(int groupId, int itemId, int order, string title) => new Item { Menu = this, ItemId = itemId, Title = title };
            public IMenuItem FindItem(int id) => null;
            public IMenuItem GetItem(int index) => null;
            public int Size() => 0;
            public void Clear() { }
        }

        static int LayoutIcon(AndroidHost host) =>
            OnUi(host, a => { var menu = new IconMenu(); a.OnCreateOptionsMenu(menu); return menu.Icons["Change layout"]; });

        // Folders in and out with Back (the root's Back leaves), Path text, Reload, list/grid switch with its
        // icon, thumbnails of pictures and SOR traces made in the background, rotation recomputes the columns.
        [Fact]
        public void BrowseFoldersLayoutsAndThumbnails()
        {
            using (var app = new AppHost())
            {
                app.CardFile("DCIM/RUN1/t2.sor", SorBuilder.StartPointWithTwoEvents().Build());
                app.CardFile("DCIM/photo.jpg", Jpeg);
                app.CardFile("DCIM/bad.png", new byte[] { 1, 2, 3 });
                app.CardFile("DCIM/trace1.sor", SorBuilder.RefEventWithThreeEvents().Build());
                app.CardFile("DCIM/report.pdf", Pdf);
                app.Host.Start();

                Assert.Contains("#PathText \"Path:/DCIM\"", app.Host.Execute("tap DCIM"));
                string screen = app.Host.Execute("tap RUN1");
                Assert.Contains("#PathText \"Path:/DCIM/RUN1\"", screen);
                Assert.Contains("\"t2.sor\"", screen);
                Assert.Contains("#PathText \"Path:/DCIM\"", app.Host.Execute("back"));
                app.CardFile("DCIM/new.pdf", Pdf);
                Assert.Contains("\"new.pdf\"", app.Host.Execute("menu Reload"));
                Assert.Equal(Resource.Drawable.ic_action_listview, LayoutIcon(app.Host));

                screen = app.Host.Execute("menu Change layout");
                Assert.Contains("#thumbnailgridview (2 columns)", screen);
                Assert.Contains("decoded 5 bytes", Line(screen, "photo.jpg"));
                Assert.Contains("drawable/jpg", Line(screen, "bad.png"));
                Assert.Contains("bitmap 960x720", Line(screen, "trace1.sor"));
                Assert.Contains("drawable/icon_pdf", Line(screen, "report.pdf"));
                Assert.Equal(Resource.Drawable.ic_action_rows, LayoutIcon(app.Host));
                Assert.Contains("#thumbnailgridview (3 columns)", app.Host.Execute("rotate"));
                Assert.Contains("bitmap 960x720", Line(app.Host.Execute("tap RUN1"), "t2.sor"));
                app.Host.Execute("back");

                screen = app.Host.Execute("menu Change layout");
                Assert.Contains("#filelistview", screen);
                Assert.Contains("drawable/icon_waveform", Line(screen, "trace1.sor"));
                Assert.Equal(Resource.Drawable.ic_action_listview, LayoutIcon(app.Host));
                Assert.Contains("#PathText \"Path:\"", app.Host.Execute("back"));
                Assert.Contains("(no activity: the app has ended)", app.Host.Execute("back"));
                Assert.Empty(app.Host.Crashes);
            }
        }

        // When the card can't be reached the layout stays; a folder or file the card can't give
        // -> the error and the Wi-Fi setting screen.
        [Fact]
        public void CardThatCannotBeReachedGivesTheError()
        {
            using (var app = new AppHost())
            {
                app.CardFile("DCIM/a.pdf", Pdf);
                string gone = app.CardFile("gone.pdf", Pdf);
                app.Host.Start();
                File.Delete(gone);
                string screen = app.Host.Execute("tap gone.pdf");
                Assert.Contains("== dialog \"Error\": \"The network is not connected.\"", screen);
                Assert.Contains("#toolbar_title \"Wi-Fi settings\"", screen);

                app.Host.Execute("tap OK");
                app.Host.Execute("menu Reload");
                Wifi(app.Host).SetWifiEnabled(false);   // and no IP was tried in station mode
                screen = app.Host.Execute("menu Change layout");
                Assert.Contains("#filelistview", screen);

                app.Card.Dispose();
                screen = app.Host.Execute("tap DCIM");
                Assert.Contains("== dialog \"Error\"", screen);
                Assert.Contains("#reload_button [Wi-Fi settings]", screen);
            }
        }

        // Long tap or a row checkbox starts select mode; in it a row tap toggles; Select all / Deselect all;
        // the buttons are enabled only while something is checked; Back ends the mode and clears the checks.
        [Fact]
        public void SelectModeChecksRowsAndEnablesTheButtons()
        {
            using (var app = new AppHost())
            {
                app.CardFile("DCIM/a.sor", new byte[] { 1 });
                app.CardFile("notes.txt", new byte[] { 1 });
                app.CardFile("top.pdf", Pdf);
                app.Host.Start();

                string screen = app.Host.Execute("longtap DCIM");
                Assert.Contains("== select mode: up | Select all | Deselect all", screen);
                Assert.Contains("[x]", Line(screen, "DCIM"));
                Assert.Contains("#download_button [Download]  #upload_button [Upload]  #mail_button [Mail]", screen);
                Assert.Contains("[x]", Line(app.Host.Execute("check notes.txt"), "notes.txt"));
                screen = app.Host.Execute("check notes.txt");   // the long-tapped row stays checked
                Assert.Contains("[x]", Line(screen, "DCIM"));
                Assert.Contains("[ ]", Line(screen, "notes.txt"));
                Assert.Contains("#download_button [Download]  #upload_button [Upload]  #mail_button [Mail]", screen);

                screen = app.Host.Execute("menu Deselect all");
                Assert.DoesNotContain("[x]", screen);
                Assert.Contains("#download_button [Download] [disabled]  #upload_button [Upload] [disabled]  #mail_button [Mail] [disabled]", screen);
                screen = app.Host.Execute("tap top.pdf");   // toggles, does not open
                Assert.Contains("[x]", Line(screen, "top.pdf"));
                Assert.Empty(app.Host.OutsideIntents);
                Assert.Contains("#download_button [Download]  #upload_button", screen);
                Assert.Contains("#mail_button [Mail] [disabled]", app.Host.Execute("check top.pdf"));

                screen = app.Host.Execute("menu Select all");
                Assert.Equal(3, screen.Split('\n').Count(l => l.Contains("#checkbox [x]")));
                screen = app.Host.Execute("back");
                Assert.DoesNotContain("select mode", screen);
                Assert.DoesNotContain("[x]", screen);
                Assert.DoesNotContain("#download_button", screen);
                Assert.Contains("#PathText \"Path:\"", screen);

                screen = app.Host.Execute("check top.pdf");
                Assert.Contains("== select mode", screen);
                Assert.Contains("[x]", Line(screen, "top.pdf"));
                Assert.DoesNotContain("[x]", Line(screen, "DCIM"));
            }
        }

        // A picture or PDF goes to a viewer with the fileprovider URI of its copy; a SOR opens the waveform
        // screen; a SOR without the vendor block -> "incompatible"; another extension does nothing.
        [Fact]
        public void OpenCardFiles()
        {
            using (var app = new AppHost())
            {
                app.CardFile("DCIM/photo.JPG", Jpeg);
                app.CardFile("DCIM/report.pdf", Pdf);
                app.CardFile("DCIM/trace1.sor", SorBuilder.RefEventWithThreeEvents().Build());
                app.CardFile("DCIM/old.sor", SorBuilder.WithoutVendorBlock().Build());
                app.CardFile("DCIM/notes.txt", new byte[] { 1 });
                app.Host.Start();
                app.Host.Execute("tap DCIM");
                const string temp = "content://com.otdrdatatransporter.droid.fileprovider/external/Android/data/com.otdrdatatransporter.droid/files/temp/";

                Assert.Contains("== outside the app: android.intent.action.VIEW image/* " + temp + "photo.JPG", app.Host.Execute("tap photo.JPG"));
                Assert.Contains("== outside the app: android.intent.action.VIEW application/pdf " + temp + "report.pdf", app.Host.Execute("tap report.pdf"));
                Assert.Equal(Pdf, File.ReadAllBytes(Path.Combine(app.Settings.DataDir, "sdcard/Android/data/com.otdrdatatransporter.droid/files/temp/report.pdf")));

                string screen = app.Host.Execute("tap trace1.sor");
                Assert.StartsWith("== WaveformActivity", screen);
                Assert.Contains("#fileNameTextView \"trace1.sor\"", screen);
                Assert.Contains("LineSeries 1000 points", screen);
                app.Host.Execute("back");

                Assert.Contains("== dialog \"Unsupported file\": \"This SOR file format is not supported.\"", app.Host.Execute("tap old.sor"));
                app.Host.Execute("tap OK");
                screen = app.Host.Execute("tap notes.txt");
                Assert.StartsWith("== MainActivity", screen);
                Assert.DoesNotContain("== dialog", screen);
                Assert.Equal(2, app.Host.OutsideIntents.Count);
                Assert.Empty(app.Host.Crashes);
            }
        }
    }
}
