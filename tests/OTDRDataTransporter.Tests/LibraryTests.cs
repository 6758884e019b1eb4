using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FlashAirClient;
using ICSharpCode.SharpZipLib.Zip;
using OTDR_Data_Transporter;
using Xunit;

namespace OTDRDataTransporter.Tests
{
    [Collection("card")]
    public class CardClientTests
    {
        readonly CardFixture card;

        /// <summary>
        /// xUnit builds a new instance for every test, so the proxy is pointed back at the shared
        /// fixture's card before each one.
        /// </summary>
        public CardClientTests(CardFixture card)
        {
            this.card = card;
            // App tests in this collection point the proxy at their own card.
            System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy(card.Server.ProxyUrl);
        }

        // The card's file list and network settings through command.cgi.
        [Fact]
        public void CommandReadsFileListAndNetworkSettings()
        {
            var stamp = new DateTime(2026, 12, 1, 10, 20, 30);
            // A fixed whole-second stamp on the folder lets the listed Time be compared exactly.
            Directory.SetLastWriteTime(Path.Combine(card.Root, "DCIM"), stamp);
            var flashAir = new FlashAir();

            var list = flashAir.Command.FileList("/");

            // The root holds exactly these two entries, and the test expects them in this order.
            Assert.Equal(new[] { "DCIM", "top.pdf" }, list.Select(f => f.Name));
            Assert.Equal(FileAttribute.Directory, list[0].Attributes);
            Assert.Equal(FileAttribute.Archive, list[1].Attributes);
            Assert.Equal(stamp, list[0].Time);
            Assert.Equal("/", list[0].Directory);
            Assert.Equal("flashair_standin", flashAir.Command.NetworkSSID);
            Assert.Equal("12345678", flashAir.Command.NetworkPassword);
            // Five minutes matches the 300000 ms that the finally block of the config test
            // restores.
            Assert.Equal(TimeSpan.FromMinutes(5), flashAir.Command.DeviceTimeout);
            var stream = new MemoryStream();
            // The entry is found through a listing of /DCIM and then downloaded, so the download
            // uses the listed entry's own path.
            flashAir.GetFile(flashAir.Command.FileList("/DCIM").Single(f => f.Name == "trace1.sor")).CopyTo(stream);
            Assert.Equal(new byte[] { 1, 2, 3 }, stream.ToArray());
        }

        // config.cgi keeps the new values only with the right master code.
        [Fact]
        public void ConfigSubmitNeedsTheMasterCode()
        {
            var flashAir = new FlashAir();
            flashAir.Config.NetworkSSID = "new ssid";
            flashAir.Config.NetworkPassword = "pass word";
            flashAir.Config.DeviceTimeout = TimeSpan.FromMinutes(10);
            // The server belongs to the shared fixture, so the finally block restores the values
            // the other tests read, such as the SSID and password checked above.
            try
            {
                // A wrong code returns false and leaves the server's SSID unchanged.
                Assert.False(flashAir.Config.Submit("wrong"));
                Assert.Equal("flashair_standin", card.Server.Ssid);

                Assert.True(flashAir.Config.Submit(card.Server.MasterCode));
                Assert.Equal("new ssid", flashAir.Command.NetworkSSID);
                Assert.Equal("pass word", card.Server.Password);
                // The ten-minute DeviceTimeout reaches the server as 10 × 60 × 1000 = 600000 ms.
                Assert.Equal(600000, card.Server.TimeoutMs);
            }
            finally
            {
                card.Server.Ssid = "flashair_standin";
                card.Server.Password = "12345678";
                card.Server.TimeoutMs = 300000;
            }
        }

        // FlashAirAccessor lists, walks and downloads by card path and by filedownload.cgi.
        [Fact]
        public void FlashAirAccessorListsWalksAndDownloads()
        {
            var accessor = new FlashAirAccessor();

            var root = accessor.getFileList("");
            Assert.True(root["DCIM"].isDir);
            Assert.False(root["top.pdf"].isDir);
            Assert.Equal("/top.pdf", root["top.pdf"].path);
            // The fixture wrote top.pdf as the 8-character ASCII text "%PDF-1.4", so the download
            // is 8 bytes.
            Assert.Equal(8, accessor.getFileToMemory(root["top.pdf"].path).Length);
            var tree = accessor.GetFileTree("/DCIM");
            // The folder entry comes before its contents, and those come before the later sibling
            // file.
            Assert.Equal(new[] { "/DCIM/RUN1", "/DCIM/RUN1/b.jpg", "/DCIM/trace1.sor" }, tree.Select(f => f.path));
            Assert.Equal(new byte[] { 1, 2, 3 }, accessor.getFileToMemory("/DCIM/trace1.sor"));

            // A second accessor built with an explicit cgi-bin base URL must return the same bytes
            // and listings.
            var tester = new FlashAirAccessor("http://127.0.0.1/cgi-bin/");
            Assert.Equal(new byte[] { 1, 2, 3 }, tester.getFileToMemory("/DCIM/trace1.sor"));
            Assert.True(tester.getFileList("/DCIM").ContainsKey("RUN1"));
            // A file the card lacks yields null rather than an exception.
            Assert.Null(tester.getFileToMemory("/DCIM/missing.sor"));
        }

        // CFileTransfer builds the tree of a selection and copies it from the card to the phone.
        [Fact]
        public void FileTransferCopiesASelectionFromCardToPhone()
        {
            var source = new FlashAirAccessor();
            var phone = new DeviceFileAccessor();
            string target = CardFixture.TempDir("phone");
            var transfer = new CFileTransfer();

            // Selected names are relative to /DCIM, and the folder RUN1 is expanded to include its
            // contents.
            var tree = transfer.CreateFileTree(source, "/DCIM", new List<string> { "RUN1", "trace1.sor" });

            Assert.Equal(new[] { "/DCIM/RUN1", "/DCIM/RUN1/b.jpg", "/DCIM/trace1.sor" }, tree.Select(f => f.path));
            foreach (var info in tree)
            {
                // Each entry lands in the folder that mirrors its place under /DCIM.
                string relative = Path.GetDirectoryName(info.path.Substring("/DCIM".Length)).TrimStart('/');
                // For "/DCIM/RUN1/b.jpg" the relative folder is "/RUN1/b.jpg" → "/RUN1" → "RUN1";
                // for "/DCIM/trace1.sor" it is "/" → "", which is the target root.
                Assert.True(transfer.ExecuteSaveFile(source, phone, Path.Combine(target, relative), info));
            }
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, File.ReadAllBytes(Path.Combine(target, "RUN1", "b.jpg")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(target, "trace1.sor")));
        }

        [Fact]
        public void FailedDownloadIsNotSaved()
        {
            var transfer = new CFileTransfer();
            // The path names no file on the card, so the download fails and ExecuteSaveFile must
            // report false.
            var missing = new FileInfomation { name = "gone.sor", path = "/DCIM/gone.sor" };

            Assert.False(transfer.ExecuteSaveFile(new FlashAirAccessor(), new DeviceFileAccessor(), CardFixture.TempDir("phone"), missing));
        }
    }

    // DROPBOX_STANDIN_ROOT is process-wide, as the proxy is: the drive's app tests set it too.
    [Collection("card")]
    public class StorageAccessorTests
    {
        // The phone's storage through PCLStorage.
        [Fact]
        public void DeviceFileAccessorReadsSavesMakesAndDeletesFolders()
        {
            string root = CardFixture.TempDir("device");
            var accessor = new DeviceFileAccessor();

            Assert.True(accessor.makeFolder(root, "RUN1"));
            // Making a folder that already exists still reports success.
            Assert.True(accessor.makeFolder(root, "RUN1"));
            Assert.True(accessor.saveFile(new byte[] { 7, 8 }, Path.Combine(root, "RUN1"), "a.sor"));
            Assert.True(accessor.saveFile(new byte[] { 9 }, root, "b.pdf"));

            var list = accessor.getFileList(root);
            Assert.True(list["RUN1"].isDir);
            Assert.Equal(Path.Combine(root, "b.pdf"), list["b.pdf"].path);
            // The tree lists RUN1, then its a.sor, then b.pdf.
            Assert.Equal(new[] { "RUN1", "a.sor", "b.pdf" }, accessor.GetFileTree(root).Select(f => f.name));
            Assert.Equal(new byte[] { 7, 8 }, accessor.getFileToMemory(Path.Combine(root, "RUN1", "a.sor")));
            // On the phone, saving over an existing name replaces the content; the drive test
            // shows the other behaviour.
            Assert.True(accessor.saveFile(new byte[] { 6 }, Path.Combine(root, "RUN1"), "a.sor"));
            Assert.Equal(new byte[] { 6 }, accessor.getFileToMemory(Path.Combine(root, "RUN1", "a.sor")));

            Assert.True(accessor.deleteFolder(Path.Combine(root, "RUN1")));
            Assert.False(Directory.Exists(Path.Combine(root, "RUN1")));
        }

        // The drive stand-in is a local folder.
        [Fact]
        public void DropboxFileAccessorListsMakesFoldersAndUploads()
        {
            string root = CardFixture.TempDir("drive");
            // The variable must be set before the accessor is built; the token value is not
            // checked by the assertions.
            Environment.SetEnvironmentVariable("DROPBOX_STANDIN_ROOT", root);
            var accessor = new DropboxFileAccessor("token");

            Assert.True(accessor.makeFolder("", "OTDR"));
            Assert.True(accessor.saveFile(new byte[] { 1 }, "/OTDR", "a.sor"));
            // On the drive a second save under the same name does not overwrite; it lands as "a
            // (1).sor", and a.sor keeps byte 1.
            Assert.True(accessor.saveFile(new byte[] { 2 }, "/OTDR", "a.sor"));

            var list = accessor.getFileList("");
            Assert.True(list["OTDR"].isDir);
            Assert.Equal("/OTDR", list["OTDR"].path);
            // The paths are sorted because the test does not depend on the order the drive
            // returns.
            Assert.Equal(new[] { "/OTDR", "/OTDR/a (1).sor", "/OTDR/a.sor" }, accessor.GetFileTree("").Select(f => f.path).OrderBy(p => p));
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(root, "OTDR", "a.sor")));
            // A missing folder makes listing throw, but makes saveFile return false.
            Assert.ThrowsAny<Exception>(() => accessor.getFileList("/missing"));
            Assert.False(accessor.saveFile(new byte[] { 3 }, "/missing", "a.sor"));

            // A folder longer than one page of the drive's listing is listed whole.
            for (int i = 0; i < 600; i++) File.WriteAllBytes(Path.Combine(root, "OTDR", i + ".sor"), new byte[0]);
            // The 600 numbered files, a.sor and "a (1).sor" give 602 entries.
            Assert.Equal(602, accessor.getFileList("/OTDR").Count);
        }

        // Browsing with FileManager, and the zip of a folder.
        [Fact]
        public void FileManagerListsDirsFirstMovesAndZips()
        {
            string root = CardFixture.TempDir("manager");
            Directory.CreateDirectory(Path.Combine(root, "b_dir", "inner"));
            Directory.CreateDirectory(Path.Combine(root, "A_dir"));
            File.WriteAllText(Path.Combine(root, "a.sor"), "x");
            File.WriteAllText(Path.Combine(root, "0.pdf"), "y");
            var manager = new FileManager(new DeviceFileAccessor(), root);

            var list = manager.getFileList(root);

            // Folders come before files, with each group in name order. Every value is false,
            // meaning nothing starts selected.
            Assert.Equal(new[] { "A_dir", "b_dir", "0.pdf", "a.sor" }, list.Keys);
            Assert.All(list.Values, selected => Assert.False(selected));
            string next = manager.GetNextDirPath("b_dir");
            // The next path is the current folder joined with "/" and the name; a name not in the
            // list gives "".
            Assert.Equal(root + "/b_dir", next);
            Assert.Equal("", manager.GetNextDirPath("nothing"));
            // Listing a folder makes it the current one, and GetUpDir then returns its parent.
            manager.getFileList(next);
            Assert.Equal(new[] { "inner" }, manager.fileList.Keys);
            Assert.Equal(root, manager.GetUpDir());
            manager.getFileList(root);
            // Once back at the root folder, asking for the parent throws.
            Assert.Throws<Exception>(() => manager.GetUpDir());

            // The archive is always named transportData.zip in the target folder. Its entry names
            // are relative to the zipped folder, and folder entries end in "/".
            string zip = manager.CreateZipFile(root, CardFixture.TempDir("zip"));
            Assert.Equal("transportData.zip", Path.GetFileName(zip));
            using (var file = new ZipFile(zip))
            {
                var names = file.Cast<ZipEntry>().Select(e => e.Name).ToList();
                Assert.Contains("a.sor", names);
                Assert.Contains("b_dir/inner/", names);
            }
        }
    }
}
