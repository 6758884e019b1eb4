using System.IO;
using Xunit;

namespace OTDRDataTransporter.Tests
{
    [Collection("card")]
    public class MainScreenTests
    {
        // A1: started on the card's Wi-Fi, the main screen names the card and lists its root.
        [Fact]
        public void StartListsTheCardsRoot()
        {
            using (var app = new AppHost())
            {
                app.CardFile("DCIM/trace1.sor", new byte[] { 1 });
                app.CardFile("top.pdf", new byte[] { 2 });

                app.Host.Start();
                string screen = app.Host.Screen();

                Assert.StartsWith("== MainActivity \"FlashAir connected\"", screen);
                Assert.Contains("DCIM", screen);
                Assert.Contains("top.pdf", screen);
            }
        }
    }
}
