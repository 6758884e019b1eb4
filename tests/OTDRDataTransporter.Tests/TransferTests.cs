/*
 * Exercises the download, mail and upload jobs and the phone storage screen end to end. Each test
 * builds a card tree with NewApp, starts the host and feeds user commands to AppHost.Do. The
 * screen text Do returns is checked, along with the files that land under the phone's sdcard
 * folder, the temp folder, an unzipped archive or the drive directory. AssertCopied is the shared
 * check that the checked folder and file arrived byte for byte while the unchecked doc.pdf did
 * not. Drive and Token touch state outside the host (a process-wide environment variable and the
 * preferences file), and the xUnit "card" collection keeps these tests from running in parallel
 * with each other. Failures are provoked by moving, deleting or disposing things between commands,
 * so the order of steps inside a test matters.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Net.Wifi;
using Xunit;

namespace OTDRDataTransporter.Tests
{
    /// <summary>
    /// The jobs that move checked card entries to the phone, to a mail and to the drive,
    /// and the phone storage screen, run through the activities as a user runs them.
    /// </summary>
    [Collection("card")]
    public class TransferTests
    {
        /// <summary>
        /// Small byte payloads for files on the card and phone; AssertCopied and the zip checks
        /// compare them only byte for byte.
        /// </summary>
        static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2 };
        static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        static readonly byte[] Pdf = { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31 };
        /// <summary>
        /// Prefix of the content URIs handed to outside apps; the path after external/ is relative
        /// to the phone's sdcard folder, as Provider + "Pictures/p.png" for Phone(app,
        /// "Pictures/p.png") shows.
        /// </summary>
        const string Provider = "content://com.otdrdatatransporter.droid.fileprovider/external/";
        /// <summary>
        /// Expected STREAM extra of the mail intent: the provider prefix followed by the same temp
        /// folder that Temp resolves on the phone.
        /// </summary>
        const string MailStream = "STREAM=" + Provider + "Android/data/com.otdrdatatransporter.droid/files/temp/";

        /// <summary>Card: DCIM/trace1.sor, DCIM/doc.pdf, DCIM/RUN1/b.jpg, DCIM/RUN1/SUB/c.sor, DCIM/RUN1/DCIM/d.sor, top.pdf.</summary>
        static AppHost NewApp(string connectedSsid = "flashair_standin")
        {
            // connectedSsid is the network the device is on at start; the default is the card's
            // own network, while "office" makes the user join the card first, as the upload test
            // does.
            var app = new AppHost(connectedSsid);
            app.CardFile("DCIM/trace1.sor", SorBuilder.RefEventWithThreeEvents().Build());
            app.CardFile("DCIM/doc.pdf", Pdf);
            app.CardFile("DCIM/RUN1/b.jpg", Jpeg);
            // c.sor sits two levels below the checked RUN1 folder, so the copy must recurse to
            // reach it.
            app.CardFile("DCIM/RUN1/SUB/c.sor", SorBuilder.NoEvents().Build());
            app.CardFile("DCIM/RUN1/DCIM/d.sor", new byte[] { 4 });      // the source folder's name again below it
            // top.pdf lies at the card root, outside DCIM, for the tests that mail or upload a
            // single file.
            app.CardFile("top.pdf", Pdf);
            return app;
        }

        /// <summary>
        /// Path.Combine with an empty path returns the sdcard folder itself, which the Back check
        /// in the phone storage test relies on.
        /// </summary>
        static string Phone(AppHost app, string path) => Path.Combine(app.Settings.DataDir, "sdcard", path);

        /// <summary>
        /// With the default empty path this is the temp folder itself, where Upload stages the
        /// checked entries and Mail writes transportData.zip; the mail copy sits in its mail
        /// subfolder.
        /// </summary>
        static string Temp(AppHost app, string path = "") =>
            Phone(app, Path.Combine("Android/data/com.otdrdatatransporter.droid/files/temp", path));

        /// <summary>The card's DCIM/RUN1 tree and DCIM/trace1.sor, byte for byte, below dir.</summary>
        static void AssertCopied(AppHost app, string dir)
        {
            // Paths are relative to the card's DCIM folder, while the copies sit directly in dir:
            // the checked entries keep their own names but lose the DCIM level above them. d.sor
            // shows that a folder below RUN1 named DCIM is copied like any other.
            foreach (string file in new[] { "trace1.sor", "RUN1/b.jpg", "RUN1/SUB/c.sor", "RUN1/DCIM/d.sor" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(app.CardRoot, "DCIM", file)), File.ReadAllBytes(Path.Combine(dir, file)));
            // doc.pdf sits beside trace1.sor but was never checked, so its absence shows only
            // checked entries are copied.
            Assert.False(File.Exists(Path.Combine(dir, "doc.pdf")));
        }

        /// <summary>
        /// Makes a fresh drive directory holding a Reports folder and readme.txt; the upload screen
        /// lists this directory, as the readme.txt checks show.
        /// </summary>
        static string Drive()
        {
            string root = CardFixture.TempDir("drive");
            Directory.CreateDirectory(Path.Combine(root, "Reports"));
            File.WriteAllText(Path.Combine(root, "readme.txt"), "drive");
            // The variable is process-wide and outlives the AppHost, so each upload test calls
            // Drive again to point at a new directory.
            Environment.SetEnvironmentVariable("DROPBOX_STANDIN_ROOT", root);
            return root;
        }

        /// <summary>
        /// Returns null when the preferences file or the key is absent, which is how a signed-out
        /// state is asserted; an empty stored value returns an empty string instead.
        /// </summary>
        static string Token(AppHost app)
        {
            string file = Path.Combine(app.Settings.DataDir, "shared_prefs", "prefs.xml");
            // For name="ACCESS_TOKEN">abc</string> the group captures abc, the text up to the next
            // '<'.
            Match m = Regex.Match(File.Exists(file) ? File.ReadAllText(file) : "", "ACCESS_TOKEN\">([^<]*)<");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// The SSID read from ConnectionInfo comes back wrapped in quotes, hence the "\"office\""
        /// comparisons.
        /// </summary>
        static WifiManager Wifi(AppHost app) => (WifiManager)app.Host.Device.GetSystemService("wifi");

        // Checked folder and file -> Download -> a phone folder -> Save here -> OK.
        [Fact]
        public void DownloadCopiesTheCheckedEntriesIntoThePhoneFolder()
        {
            using (AppHost app = NewApp())
            {
                // The target folder must exist before start so it appears in the phone picker.
                Directory.CreateDirectory(Phone(app, "Download"));
                app.Host.Start();

                // Download opens the phone storage screen in pick mode, where Save here is
                // enabled, unlike the disabled button seen when the screen is opened from the
                // menu.
                string screen = app.Do("tap DCIM", "check RUN1", "check trace1.sor", "tap Download");
                Assert.StartsWith("== InternalStorageActivity", screen);
                Assert.Contains("[Save here]", screen);
                Assert.DoesNotContain("[Save here] [disabled]", screen);
                // Tapping Save here inside Download only asks Confirm; nothing is copied until OK.
                Assert.Contains("== dialog \"Confirm\"", app.Do("tap Download", "tap Save here"));

                screen = app.Do("tap OK");
                AssertCopied(app, Phone(app, "Download"));
                Assert.Contains("\"RUN1\"", screen);
                Assert.Contains("\"trace1.sor\"", screen);
                // No open dialog means the copy finished without an error dialog.
                Assert.Empty(app.Host.ShowingDialogs);
                Assert.Empty(app.Host.Crashes);
            }
        }

        // Download errors: a file gone from the card stops the copy at it; an unreachable card stops before the question.
        [Fact]
        public void DownloadStopsWithTheErrorWhenTheCardFails()
        {
            using (AppHost app = NewApp())
            {
                app.Host.Start();
                app.Do("tap DCIM", "check RUN1", "check trace1.sor", "tap Download");
                string trace = Path.Combine(app.CardRoot, "DCIM/trace1.sor");
                // The file disappears after it was listed and checked, so Save here reports the
                // storage error at once instead of asking Confirm.
                File.Move(trace, trace + ".bak");
                Assert.Contains("== dialog \"Storage error\"", app.Do("tap Save here"));
                File.Move(trace + ".bak", trace);
                // With the file restored, OK dismisses the error and Save here asks Confirm again;
                // the next OK answers it.
                app.Do("tap OK", "tap Save here");

                File.Delete(Path.Combine(app.CardRoot, "DCIM/RUN1/b.jpg"));
                string screen = app.Do("tap OK");
                Assert.Contains("== dialog \"Storage error\"", screen);
                Assert.Contains("\"RUN1\"", screen);
                // RUN1 is copied before trace1.sor: the folder exists on the phone but trace1.sor
                // was never written, so the copy stops at the failing file rather than skipping
                // it.
                Assert.True(Directory.Exists(Phone(app, "RUN1")));
                Assert.False(File.Exists(Phone(app, "trace1.sor")));

                // Disposing the card makes it unreachable, and the error then comes before any
                // Confirm question.
                app.Card.Dispose();
                screen = app.Do("tap OK", "tap Save here");
                Assert.Contains("== dialog \"Storage error\"", screen);
                Assert.DoesNotContain("\"Confirm\"", screen);
                Assert.Empty(app.Host.Crashes);
            }
        }

        // The phone storage from the menu: browse, open files, make a folder, Back up and out.
        [Fact]
        public void PhoneStorageBrowsesOpensFilesAndMakesAFolder()
        {
            using (AppHost app = NewApp())
            {
                Directory.CreateDirectory(Phone(app, "Pictures"));
                File.WriteAllBytes(Phone(app, "Pictures/p.png"), Png);
                File.WriteAllBytes(Phone(app, "Pictures/r.pdf"), Pdf);
                SorBuilder.StartPointWithTwoEvents().WriteTo(Phone(app, "Pictures/t.sor"));
                // bad.sor is built without the vendor block and must be refused with the
                // Unsupported file dialog.
                SorBuilder.WithoutVendorBlock().WriteTo(Phone(app, "Pictures/bad.sor"));
                app.Host.Start();

                string screen = app.Do("menu Internal storage");
                Assert.StartsWith("== InternalStorageActivity", screen);
                // Opened from the menu there is nothing to save, so Save here stays disabled.
                Assert.Contains("[Save here] [disabled]", screen);
                Assert.Contains("Path:" + Phone(app, "Pictures"), app.Do("tap Pictures"));
                Assert.Contains("outside the app: android.intent.action.VIEW image/* " + Provider + "Pictures/p.png", app.Do("tap p.png"));
                Assert.Contains("outside the app: android.intent.action.VIEW application/pdf " + Provider + "Pictures/r.pdf", app.Do("tap r.pdf"));
                // A .sor file opens inside the app, and Back returns to the same folder.
                Assert.StartsWith("== WaveformActivity", app.Do("tap t.sor"));
                Assert.StartsWith("== InternalStorageActivity", app.Do("back"));
                Assert.Contains("== dialog \"Unsupported file\"", app.Do("tap bad.sor"));
                File.Delete(Phone(app, "Pictures/t.sor"));      // gone since the listing
                // The listing is stale, so tapping t.sor must show the storage error; the empty
                // Crashes check at the end confirms nothing was thrown.
                Assert.Contains("== dialog \"Storage error\"", app.Do("tap OK", "tap t.sor"));

                // Back inside a subfolder climbs one level: the Path line ends right after sdcard
                // and Pictures' files are no longer listed.
                screen = app.Do("tap OK", "back");
                Assert.Contains("Path:" + Phone(app, "") + "\"", screen);
                Assert.DoesNotContain("p.png", screen);
                Assert.Contains("== dialog \"New folder\"", app.Do("tap New folder"));
                screen = app.Do("type \"folder name\" Mine", "tap OK");
                Assert.Contains("\"Mine\"", screen);
                Assert.True(Directory.Exists(Phone(app, "Mine")));
                // Back at the storage root leaves the screen.
                Assert.StartsWith("== MainActivity", app.Do("back"));
                Assert.Empty(app.Host.Crashes);
            }
        }

        // A checked folder and file are copied to temp/mail (old content gone), zipped and sent.
        [Fact]
        public void MailZipsTheCheckedEntries()
        {
            using (AppHost app = NewApp())
            {
                app.Host.Start();
                // Leftovers made in temp/mail before Mail must be removed before the new copy.
                Directory.CreateDirectory(Temp(app, "mail/old"));
                File.WriteAllText(Temp(app, "mail/old/stale.txt"), "x");

                string screen = app.Do("tap DCIM", "check RUN1", "check trace1.sor", "tap Mail");
                // A SEND intent of type message/rfc822 carrying the zip is what leaves the app.
                Assert.Contains("== outside the app: android.intent.action.SEND message/rfc822 ", screen);
                Assert.Contains(MailStream + "transportData.zip", screen);
                Assert.False(Directory.Exists(Temp(app, "mail/old")));
                // The unzipped copy stays in temp/mail after the zip is sent.
                AssertCopied(app, Temp(app, "mail"));

                string unzipped = CardFixture.TempDir("unzipped");
                ZipFile.ExtractToDirectory(Temp(app, "transportData.zip"), unzipped);
                AssertCopied(app, unzipped);
                // Exactly four files, so the zip holds neither the stale file nor doc.pdf.
                Assert.Equal(4, Directory.GetFiles(unzipped, "*", SearchOption.AllDirectories).Length);
                Assert.Empty(app.Host.Crashes);
            }
        }

        // Mail rules: one plain file goes as it is, one (empty) folder is zipped; a card gone -> the error.
        [Fact]
        public void MailAttachesOnePlainFileAsItIsAndReportsAGoneCard()
        {
            using (AppHost app = NewApp())
            {
                // An empty folder made straight on the card, to show a folder with no files is
                // still zipped.
                Directory.CreateDirectory(Path.Combine(app.CardRoot, "EMPTY"));
                app.Host.Start();
                // A single checked plain file is attached from temp/mail under its own name
                // instead of being zipped.
                Assert.Contains(MailStream + "mail/top.pdf", app.Do("check top.pdf", "tap Mail"));
                Assert.Contains(MailStream + "transportData.zip", app.Do("menu up", "check EMPTY", "tap Mail"));
                using (ZipArchive zip = ZipFile.OpenRead(Temp(app, "transportData.zip")))
                    Assert.Equal(new[] { "EMPTY/" }, zip.Entries.Select(e => e.FullName));
                // top.pdf is deleted after the listing, so Mail of the stale entry ends in the
                // Error dialog.
                File.Delete(Path.Combine(app.CardRoot, "top.pdf"));
                Assert.Contains("== dialog \"Error\"", app.Do("menu up", "check top.pdf", "tap Mail"));
                app.Do("tap OK", "menu Reload", "check EMPTY");

                // With the card disposed, Mail fails before any intent leaves the app.
                app.Card.Dispose();
                string screen = app.Do("tap Mail");
                Assert.Contains("== dialog \"Error\"", screen);
                Assert.DoesNotContain("outside the app", screen);
                Assert.Empty(app.Host.Crashes);
            }
        }

        // Upload from the card's Wi-Fi: pick a network, sign in, browse, make a folder, save,
        // then Back out signed in and the main screen reconnects to the card.
        [Fact]
        public void UploadSignsInAndSavesIntoTheDriveFolder()
        {
            // The device starts on office, so the card's network has to be joined with its
            // password first.
            using (AppHost app = NewApp("office"))
            {
                string drive = Drive();
                app.Host.Start();
                app.Do("tap flashair_standin", "type password 12345678", "tap OK");

                string screen = app.Do("tap DCIM", "check RUN1", "check trace1.sor", "tap Upload");
                // Upload stages the checked entries in the temp folder while still on the card's
                // network, then asks which network reaches the drive.
                AssertCopied(app, Temp(app));
                Assert.Contains("== dialog \"Select Wi-Fi\"", screen);
                screen = app.Do("tap office", "type password officepass", "tap Connect");
                // Joining office takes the device off the card's network.
                Assert.Equal("\"office\"", Wifi(app).ConnectionInfo.SSID);
                Assert.StartsWith("== DropboxActivity", screen);
                Assert.Contains("\"readme.txt\"", screen);
                // Signing in saves a token in the preferences.
                Assert.NotNull(Token(app));

                Assert.Contains("Path:/Reports", app.Do("tap Reports"));
                Assert.Contains("\"Run\"", app.Do("tap New folder", "type \"folder name\" Run", "tap OK"));
                Assert.Contains("== dialog \"Confirm\"", app.Do("tap Upload"));
                screen = app.Do("tap OK");
                // Saving into Reports puts the entries there, next to the new Run folder, and not
                // at the drive root.
                AssertCopied(app, Path.Combine(drive, "Reports"));
                Assert.True(Directory.Exists(Path.Combine(drive, "Reports/Run")));
                Assert.Contains("\"RUN1\"", screen);
                Assert.False(Directory.Exists(Path.Combine(drive, "RUN1")) || File.Exists(Path.Combine(drive, "trace1.sor")));

                // The first Back climbs from Reports to the drive root; only the second one asks
                // about logging out.
                Assert.Contains("Path:\"", app.Do("back"));
                Assert.Contains("== dialog \"Confirm\": \"Log out of Dropbox before closing?\"", app.Do("back"));
                screen = app.Do("tap Stay logged in");
                // Staying logged in returns to the main screen, which rejoins the card, lists DCIM
                // again and keeps the token.
                Assert.StartsWith("== MainActivity \"FlashAir connected\"", screen);
                Assert.Contains("Path:/DCIM\"", screen);
                Assert.Contains("\"trace1.sor\"", screen);
                Assert.Equal("\"flashair_standin\"", Wifi(app).ConnectionInfo.SSID);
                Assert.NotNull(Token(app));
                Assert.Empty(app.Host.Crashes);
            }
        }

        // Upload rules: a network saved in "Internet" is joined again without the picker and the kept
        // token signs in without a new sign-in; in station mode nothing is changed.
        [Fact]
        public void UploadReusesTheSavedNetworkAndTokenAndSkipsTheChangeInStationMode()
        {
            using (AppHost app = NewApp())
            {
                Drive();
                app.Host.Start();
                // The first upload picks office by hand and signs in, which saves both the network
                // and the token.
                app.Do("check top.pdf", "tap Upload", "tap office", "type password officepass", "tap Connect");
                string token = Token(app);
                // Back on the card's network before the second upload, so that upload has to
                // change networks again.
                app.Do("back", "tap Stay logged in", "tap flashair_standin", "type password 12345678", "tap OK");

                // The second upload reaches the drive screen with no dialog, back on office and
                // with the same token.
                string screen = app.Do("check top.pdf", "tap Upload");
                Assert.StartsWith("== DropboxActivity", screen);
                Assert.DoesNotContain("== dialog", screen);
                Assert.Equal("\"office\"", Wifi(app).ConnectionInfo.SSID);
                Assert.Equal(token, Token(app));

                // Change target with an IP address switches to station mode; the next upload then
                // leaves Wi-Fi on the card's SSID.
                app.Do("back", "tap Stay logged in", "menu Change network", "tap Change target", "type \"IP address\" 127.0.0.1", "tap Connect");
                screen = app.Do("check top.pdf", "tap Upload");
                Assert.StartsWith("== DropboxActivity", screen);
                Assert.DoesNotContain("== dialog", screen);
                Assert.Equal("\"flashair_standin\"", Wifi(app).ConnectionInfo.SSID);
                Assert.Empty(app.Host.Crashes);
            }
        }

        // Upload rules: mobile data; Upload and Reload of a vanished drive folder; Logout menu signs in again;
        // the logout question's No stays and Logout finishes signed out.
        [Fact]
        public void UploadOverMobileDataThenReloadLogoutAndTheLogoutQuestion()
        {
            using (AppHost app = NewApp())
            {
                string drive = Drive();
                app.Host.Start();
                string top = Path.Combine(app.CardRoot, "top.pdf");
                // With top.pdf moved away after start, staging the checked file for Upload fails
                // with Error.
                File.Move(top, top + ".bak");
                Assert.Contains("== dialog \"Error\"", app.Do("check top.pdf", "tap Upload"));
                File.Move(top + ".bak", top);

                // Mobile data turns Wi-Fi off instead of joining a network.
                string screen = app.Do("tap OK", "menu Reload", "check top.pdf", "tap Upload", "tap Mobile data");
                Assert.StartsWith("== DropboxActivity", screen);
                Assert.Equal(WifiState.Disabled, Wifi(app).WifiState);
                string token = Token(app);

                app.Do("tap Reports");
                // Reports is removed on the drive while it is open, so saving into it gives the
                // Saving error.
                Directory.Delete(Path.Combine(drive, "Reports"));
                Assert.Contains("== dialog \"Saving error\"", app.Do("tap Upload", "tap OK"));
                // Refreshing the vanished folder shows an error dialog and turns the sign-in
                // button into Select Wi-Fi.
                screen = app.Do("tap OK", "menu Refresh");
                Assert.Contains("#signInBtn [Select Wi-Fi]", screen);
                Assert.Contains("== dialog", screen);
                Assert.Contains("\"Select Wi-Fi\"", app.Do("tap OK", "tap Select Wi-Fi"));

                // Logout from the menu signs in again at once, replacing the token with a
                // different one.
                screen = app.Do("tap Mobile data", "menu Logout", "tap OK");
                Assert.Contains("\"readme.txt\"", screen);
                Assert.NotEqual(token, Token(app));
                Assert.NotNull(Token(app));

                // No to the logout question keeps the drive screen and leaves no dialog open.
                Assert.StartsWith("== DropboxActivity", app.Do("menu up", "tap No"));
                Assert.Empty(app.Host.ShowingDialogs);
                // Answering Logout closes the screen and removes the token from the preferences.
                Assert.StartsWith("== MainActivity", app.Do("back", "tap Logout"));
                Assert.Null(Token(app));
                Assert.Empty(app.Host.Crashes);
            }
        }
    }
}
