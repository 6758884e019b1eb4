using System.IO;
using System.Linq;
using OTDR_Data_Transporter.Droid.Activity.WaveformActivity.Display;
using Xunit;
using R = OTDR_Data_Transporter.Droid.Resource;

namespace OTDRDataTransporter.Tests
{
    /// <summary>The waveform screen, the event list and the card settings, driven as a user does.</summary>
    [Collection("card")]
    public class TraceScreenTests
    {
        private static string Line(string screen, string start) => screen.Split('\n').First(l => l.StartsWith(start));

        private static CWaveformView WaveformView(AppHost app) =>
            app.Host.Run(() => app.Host.CurrentActivity.FindViewById<CWaveformView>(R.Id.waveformView));

        /// <summary>Opens DCIM/name on the card, built by sor, in the waveform screen.</summary>
        private static string OpenFromCard(AppHost app, string name, SorBuilder sor)
        {
            app.CardFile("DCIM/" + name, sor.Build());
            app.Host.Start();
            return app.Do("tap DCIM", "tap " + name);
        }

        // A RefEvent trace from the card: plot, cursor, markers, 2-point result, delete, visible-all, event area.
        [Fact]
        public void WaveformScreen_CursorMarkersResultAndEventArea()
        {
            using (var app = new AppHost())
            {
                string s = OpenFromCard(app, "ref3.sor", SorBuilder.RefEventWithThreeEvents());
                Assert.Contains("#fileNameTextView \"ref3.sor\"", s);
                Assert.Contains("plot: LineSeries 1000 points, Bottom 0..2.04,", s);
                Assert.Contains("\"Wavelength:1310nm\"  #rangeDistanceTextView \"Range:2km\"  #pulseWidthTextView \"Pulse width:100ns\"", s);

                // The cursor appears where it is touched and follows the drag; distance from R and level.
                Assert.Contains("draws: 2 lines, \"-40.8m 30.0dB\"", app.Do("touch #waveformView down 10 300"));
                Assert.Contains("draws: 2 lines, \"526.9m 23.1dB\"", app.Do("touch #waveformView move 300 300", "touch #waveformView up 300 300"));
                Assert.Contains("\"526.9m 23.1dB\", \"1\"", app.Do("tap #marker1Button"));
                s = app.Do("touch #waveformView down 300 300", "touch #waveformView move 700 300", "touch #waveformView up 700 300", "tap #marker2Button");
                Assert.Contains("\"1\", \"2\", \"9.2dB\", \"755.6m\", \"12.2dB/km\"", s);

                // Marker 1 dragged by touch (the cursor is away at 700): the result follows; past marker 2 it goes.
                s = app.Do("touch #waveformView down 300 300", "touch #waveformView move 100 300", "touch #waveformView up 100 300");
                Assert.Contains("\"1\", \"2\", \"13.9dB\", \"1.133km\", \"12.2dB/km\"", s);
                s = app.Do("touch #waveformView down 100 300", "touch #waveformView move 900 300", "touch #waveformView up 900 300");
                Assert.Equal("#waveformView draws: 4 lines, \"1.282km 13.8dB\", \"1\", \"2\"", Line(s, "#waveformView"));

                Assert.Equal("#waveformView", Line(app.Do("tap #markerDelButton"), "#waveformView"));

                // Visible-all undoes a zoom (the host has no pinch: the axis is zoomed as a pinch would).
                CWaveformView view = WaveformView(app);
                app.Host.Post(() => { view.plotView.Model.Axes[0].Zoom(0.5, 1.0); view.plotView.Invalidate(); });
                Assert.Contains("Bottom 0.5..1,", app.Do("screen"));
                Assert.Contains("Bottom 0..2.04,", app.Do("tap #visibleAllButton"));

                // Event area: marker buttons off, event markers drawn; a tapped marker becomes the current event.
                s = app.Do("tap #analysisButton");
                Assert.Contains("#marker1Button [image] [disabled]  #marker2Button [image] [disabled]  #markerDelButton [image] [disabled]", s);
                Assert.Contains("draws: 3 lines, \"R\", \"1\", \"E\"", s);
                s = app.Do("touch #waveformView down 430 300", "touch #waveformView up 430 300");
                Assert.Contains("#event_listview_item_event_no \"1\"  #event_listview_item_distance \"0.817\"", s);
                Assert.Equal(new[] { false, true, false }, view.eventMarkers.Select(m => m.isCurrent));

                s = app.Do("tap #analysisButton");
                Assert.Contains("#marker1Button [image]  #marker2Button [image]  #markerDelButton [image]  #eventListButton [image]", s);
                Assert.Contains("\"Wavelength:1310nm\"", s);
            }
        }
        // Waveform rules on a trace over 4000 points: thinned plot, km labels and result, touches mapped into a zoomed window.
        [Fact]
        public void WaveformScreen_LongTrace_KmResultAndTouchInZoomedWindow()
        {
            using (var app = new AppHost())
            {
                string s = OpenFromCard(app, "long.sor", SorBuilder.LongTrace());
                Assert.Contains("plot: LineSeries 2000 points, Bottom 0..20.412,", s);
                Assert.Contains("\"Range:20km\"", s);
                s = app.Do("touch #waveformView down 10 300", "touch #waveformView move 270 300", "touch #waveformView up 270 300", "tap #marker1Button",
                    "touch #waveformView down 270 300", "touch #waveformView move 810 300", "touch #waveformView up 810 300", "tap #marker2Button");
                Assert.Contains("draws: 4 lines, \"15.306km 11.3dB\", \"1\", \"2\", \"12.5dB\", \"10.201km\", \"1.2dB/km\"", s);

                // Zoomed to 10..20 km (as a pinch would): the cursor, now at pixel 573, is dragged within that window.
                CWaveformView view = WaveformView(app);
                app.Host.Post(() => { view.plotView.Model.Axes[0].Zoom(10, 20); view.plotView.Invalidate(); view.Invalidate(); });
                s = app.Do("touch #waveformView down 573 300", "touch #waveformView move 1000 300", "touch #waveformView up 1000 300");
                Assert.Contains("draws: 4 lines, \"19.258km 6.4dB\"", s);
            }
        }

        // The waveform screen from phone storage: a StartPoint trace (cursor distance from 0, no R), then one without events.
        [Fact]
        public void WaveformScreen_FromPhoneStorage_StartPointAndNoEvents()
        {
            using (var app = new AppHost())
            {
                string sdcard = Path.Combine(app.Settings.DataDir, "sdcard");
                Directory.CreateDirectory(sdcard);
                SorBuilder.StartPointWithTwoEvents().WriteTo(Path.Combine(sdcard, "start.sor"));
                SorBuilder.NoEvents().WriteTo(Path.Combine(sdcard, "none.sor"));
                app.Host.Start();
                string s = app.Do("menu Internal storage", "tap start.sor");
                Assert.Contains("#fileNameTextView \"start.sor\"", s);
                Assert.Contains("draws: 2 lines, \"0.0m 30.0dB\"", app.Do("touch #waveformView down 10 300"));
                Assert.Contains("draws: 2 lines, \"1\", \"E\"", app.Do("tap #analysisButton"));

                s = app.Do("back", "tap none.sor");
                Assert.Contains("#fileNameTextView \"none.sor\"", s);
                Assert.Contains("#eventListButton [image] [disabled]", s);
                Assert.Contains("#analysisButton [drawable/Information_Button_Analysis] [disabled]", s);
            }
        }

        // The event list from the event-list button; a row picked there is shown in the waveform's event area.
        [Fact]
        public void EventList_SelectsARowAndReturnsIt()
        {
            using (var app = new AppHost())
            {
                OpenFromCard(app, "ref3.sor", SorBuilder.RefEventWithThreeEvents());
                string s = app.Do("tap #eventListButton");
                Assert.StartsWith("== EventListActivity", s);
                Assert.Contains("#textView2 \"File name ： ref3.sor\"\n#textView4 \" : 1310nm          \"", s);
                Assert.Contains("#textView16 \" : 1.634km\"\n\"No.\"  \"Distance\"  \"Splice loss\"", s);
                Assert.Contains("[0] #event_listview_item_event_no \"R\"  #event_listview_item_distance \"0.000\"  #event_listview_item_splice_loss \"0.500\"  #event_listview_item_return_loss \"45.000\"", s);
                Assert.Contains("[1] #event_listview_item_event_no \"1\"  #event_listview_item_distance \"0.817\"", s);
                Assert.Contains("drawable/event_type_splice_plus", Line(s, "  [1]"));
                Assert.Contains("[2] (background LightBlue)  #event_listview_item_event_no \"E\"  #event_listview_item_distance \"1.634\"  #event_listview_item_splice_loss \"----\"", s);
                Assert.Contains("drawable/event_type_reflected", Line(s, "  [2]"));

                // R cannot be selected; 1 can, and a second tap on it returns it.
                Assert.StartsWith("  [2] (background LightBlue)", Line(app.Do("tap R"), "  [2]"));
                s = app.Do("tap 1");
                Assert.StartsWith("  [1] (background LightBlue)", Line(s, "  [1]"));
                Assert.DoesNotContain("LightBlue", Line(s, "  [2]"));
                s = app.Do("tap 1");
                Assert.StartsWith("== WaveformActivity", s);
                Assert.Contains("#marker1Button [image] [disabled]", s);
                Assert.Contains("#event_listview_item_event_no \"1\"  #event_listview_item_distance \"0.817\"", s);
                CWaveformView view = WaveformView(app);
                Assert.Equal(new[] { false, true, false }, view.eventMarkers.Select(m => m.isCurrent));

                // The up arrow returns the selected row too; Back returns nothing.
                Assert.Contains("#event_listview_item_event_no \"E\"", app.Do("tap #eventListButton", "tap E", "menu up"));
                Assert.Equal(new[] { false, false, true }, view.eventMarkers.Select(m => m.isCurrent));
                s = app.Do("tap #eventListButton", "tap 1", "back");
                Assert.StartsWith("== WaveformActivity", s);
                Assert.Contains("#event_listview_item_event_no \"E\"", s);
            }
        }

        private const string DoneDisabled = "#settingActivity_done_button [Done] [disabled]";

        // The card's settings fill the screen; Done, the master code and config.cgi change them on the card.
        [Fact]
        public void Settings_ReadFromTheCardAndChanged()
        {
            using (var app = new AppHost())
            {
                app.Card.TimeoutMs = 1200000;
                app.Host.Start();
                string s = app.Do("menu Settings");
                Assert.StartsWith("== SettingActivity \"Settings\"", s);
                Assert.Contains("#settingActivity_ssid_inputbox edit \"flashair_standin\"", s);
                Assert.Contains("#settingActivity_password_inputbox edit \"12345678\"", s);
                Assert.Contains("#settingActivity_timeout_spinner spinner \"20 min\" (3 of 5)", s);
                Assert.DoesNotContain(DoneDisabled, s);

                s = app.Do("type #settingActivity_ssid_inputbox new_ssid", "type #settingActivity_password_inputbox newpass99",
                    "select #settingActivity_timeout_spinner 2", "tap Done");
                Assert.Contains("== dialog \"Authentication\": \"Enter the master code.\"  [Yes] [No]", s);
                s = app.Do("type \"master code\" 0123456789ab", "tap Yes");
                Assert.Contains("== dialog \"Settings changed\": \"The settings were changed.\"", s);
                Assert.Equal(new object[] { "new_ssid", "newpass99", 600000 }, new object[] { app.Card.Ssid, app.Card.Password, app.Card.TimeoutMs });
            }
        }

        // Settings rules: Done needs an SSID and 8+ password characters; an unknown timeout shows 5 min; a wrong master code changes nothing.
        [Fact]
        public void Settings_DoneRuleUnknownTimeoutAndWrongMasterCode()
        {
            using (var app = new AppHost())
            {
                app.Card.TimeoutMs = 45000;
                app.Host.Start();
                Assert.Contains("spinner \"5 min\" (1 of 5)", app.Do("menu Settings"));
                Assert.Contains(DoneDisabled, app.Do("type #settingActivity_password_inputbox 1234567"));
                Assert.DoesNotContain(DoneDisabled, app.Do("type #settingActivity_password_inputbox abcdefgh"));
                app.Host.Type("#settingActivity_ssid_inputbox", "");
                Assert.Contains(DoneDisabled, app.Do("screen"));
                Assert.DoesNotContain(DoneDisabled, app.Do("type #settingActivity_ssid_inputbox x"));

                string s = app.Do("tap Done", "type \"master code\" wrong", "tap Yes");
                Assert.Contains("== dialog \"Settings not changed\": \"The settings could not be changed.\"", s);
                Assert.Equal(new object[] { "flashair_standin", "12345678", 45000 }, new object[] { app.Card.Ssid, app.Card.Password, app.Card.TimeoutMs });
            }
        }

        // Settings with the tester joined instead of the card: no settings screen, the not-connected dialog.
        [Fact]
        public void Settings_WithAnotherDevice_ShowsNotConnected()
        {
            using (var app = new AppHost("tester_ap"))
            {
                app.Host.Start();
                string s = app.Do("menu Settings");
                Assert.StartsWith("== MainActivity", s);
                Assert.Contains("== dialog \"Error\": \"The network is not connected.\"  [OK]", s);
            }
        }
    }
}
