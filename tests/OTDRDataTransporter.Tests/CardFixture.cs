using System;
using System.IO;
using FlashAirCard;
using Xunit;

namespace OTDRDataTransporter.Tests
{
    /// <summary>
    /// A card stand-in on a free port serving a temp folder (DCIM/trace1.sor, DCIM/RUN1/b.jpg,
    /// top.pdf), reached through HttpClient.DefaultProxy as the app reaches it.
    /// </summary>
    public sealed class CardFixture : IDisposable
    {
        public string Root { get; } = TempDir("card");
        public CardServer Server { get; }

        public CardFixture()
        {
            Directory.CreateDirectory(Path.Combine(Root, "DCIM", "RUN1"));
            File.WriteAllBytes(Path.Combine(Root, "DCIM", "trace1.sor"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(Root, "DCIM", "RUN1", "b.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });
            File.WriteAllText(Path.Combine(Root, "top.pdf"), "%PDF-1.4");
            Server = new CardServer(Root);
            Server.Start();
        }

        public static string TempDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "otdr-tests-" + name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Tests that reach the card share the process-wide proxy, so they run one at a time.
    /// </summary>
    [CollectionDefinition("card")]
    public class CardCollection : ICollectionFixture<CardFixture>
    {
    }
}
