/*
 * Tests build SOR bytes with SorBuilder, parse them with CSorFileReader into CSorVer2, turn the
 * result into display data with CWaveformManager.createWaveForm, and call the COTDRConvert helpers
 * directly. Read requires ReadSor to succeed. Waveform chains Build, Read and createWaveForm under
 * invariant culture. Defective builds a valid preset and then corrupts it at offsets found by
 * IndexOf. Expected distances use K: a builder time in 100 ps is 10 of K's units, so travel time ×
 * 10 × K ÷ (group index ÷ 100000) gives km.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using OTDR_Data_Transporter.OTDRCore;
using OTDR_Data_Transporter.SORFileIO;
using OTDR_Data_Transporter.SORFileIO.Reader;
using Xunit;

namespace OTDRDataTransporter.Tests
{
    public class SorTests
    {
        // km per 10 ps of travel at group index 1.0 (KOUSOKU / 1e14)
        private const double K = 2.99792458e-6;
        /// <summary>
        /// The enum values are cast to int so they can index each CEvent's eventMarkers array
        /// directly.
        /// </summary>
        private const int M1 = (int)COTDRConvert.EVENTMARKER_TYPE.M1, M2 = (int)COTDRConvert.EVENTMARKER_TYPE.M2;

        // ===== Reading a SOR trace =====

        [Fact]
        public void ReadSor_BuiltTrace_ReturnsValuesFromEveryBlock()
        {
            SorBuilder b = SorBuilder.RefEventWithThreeEvents();
            byte[] bytes = b.Build();

            CSorVer2 sor = Read(bytes);

            // Strings come back with their NUL terminator, so every expected string below ends in
            // "\0".
            Assert.Equal("CABLE-1\0", sor.genParamsBlock.cableId);
            Assert.Equal(13100, sor.fixedParamsBlock.actualWavelength);
            Assert.Equal(146800, sor.fixedParamsBlock.groupIndex);
            Assert.Equal(new[] { -45000, -50000, -14000 }, sor.keyEventBlock.Select(e => e.eventReflectance));
            // Event 1 sits at index 400, and each sample is DataSpacing / 10000 = 100 time units.
            // AddEvent puts all five markers at 400 × 100 = 40000.
            Assert.Equal(Enumerable.Repeat(40000, 5), sor.keyEventBlock[1].markerLocations);
            Assert.Equal(b.DataPoints, sor.dataPointsBlock.dataForScaleFactor);
            Assert.Equal("RefEvent\0", sor.YSAnalysisParamsBlock.firstPointState);
            Assert.Equal(new[] { 500, 1700, 3200 }, sor.YSEventParamsBlock.totalLosses);
            Assert.Equal(2500, sor.YSAcqParamsBlock.attenuation);
            // A fresh reader is used, so ReadDataPoints is checked on its own rather than after
            // ReadSor.
            Assert.Equal(b.DataPoints, new CSorFileReader(bytes).ReadDataPoints());
        }

        [Fact]
        public void ReadSor_FileWithoutVendorBlock_IsRejectedButItsDataPointsStillRead()
        {
            SorBuilder b = SorBuilder.WithoutVendorBlock();
            byte[] bytes = b.Build();
            CSorVer2 sor = new CSorVer2();

            // Without the WelbetorSpecial block the whole parse fails, but the data point list is
            // still readable on its own.
            Assert.False(new CSorFileReader(bytes).ReadSor(ref sor));
            Assert.Equal(b.DataPoints, new CSorFileReader(bytes).ReadDataPoints());
        }

        /// <summary>
        /// Each case names a corruption made by Defective. Only the truncated checksum still lets
        /// ReadDataPoints return samples.
        /// </summary>
        [Theory]
        [InlineData("file does not start with Map", false)]
        [InlineData("map revision 0", false)]
        [InlineData("block id differs from map order", false)]
        [InlineData("map size differs from block", false)]
        [InlineData("negative data point count", false)]
        [InlineData("data point count past end of file", false)]
        [InlineData("checksum block cut short", true)]
        public void ReadSor_MalformedFile_ReturnsFalse(string defect, bool dataPointsStillRead)
        {
            byte[] bytes = Defective(defect);
            CSorVer2 sor = new CSorVer2();

            Assert.False(new CSorFileReader(bytes).ReadSor(ref sor));
            Assert.Equal(dataPointsStillRead, new CSorFileReader(bytes).ReadDataPoints() != null);
        }

        [Theory]
        [InlineData(100)]
        [InlineData(101)]
        [InlineData(102)]
        [InlineData(103)]
        [InlineData(104)]
        public void ReadSor_VendorSubBlockRevision_GatesOptionalFields(int revision)
        {
            SorBuilder b = SorBuilder.StartPointWithTwoEvents();
            // EventParams only has one optional field (codes at 101), so its revision is capped at
            // 101.
            b.AnalysisRevision = b.AcqRevision = (short)revision;
            b.EventParamsRevision = (short)Math.Min(revision, 101);
            b.Divisions = new List<int> { 1000, 2000 };

            CSorVer2 sor = Read(b.Build());

            var an = sor.YSAnalysisParamsBlock;
            // Fields past the written revision must read as zero or empty, not as bytes from the
            // next field.
            Assert.Equal(revision >= 101, an.isSplitterInfoOn);
            Assert.Equal(revision >= 101 ? b.SplitterThreshold : 0u, an.splitterThreshold);
            Assert.Equal(revision >= 102 ? b.SplitterLossThreshold : 0u, an.faultEventSplitterLossThreshold);
            Assert.Equal(revision >= 103 ? b.TotalLossThreshold : 0u, an.faultEventTotalLossThreshold);
            Assert.Equal(revision >= 104 ? b.ConnectorLossThreshold : 0u, an.faultEventConnectorLossThreshold);
            // The codes {2, 1} are the ones AddEvent gave the preset's two events.
            Assert.Equal(revision >= 101 ? new[] { 2, 1 } : new int[0], sor.YSEventParamsBlock.eventCodes);
            var acq = sor.YSAcqParamsBlock;
            Assert.Equal(revision >= 101 ? b.BoardTemperature : 0, acq.measureBoardTemperature);
            Assert.Equal(revision >= 102 ? b.PonMode : 0, acq.ponMode);
            Assert.Equal(revision >= 103 ? b.NoiseStartPoint : 0, acq.noiseStartPoint);
            Assert.Equal(revision >= 104 ? b.Divisions : new List<int>(), acq.divisionDecibels);
        }

        [Fact]
        public void ReadSor_CursorAndFreeMarkersFlaggedOn_ReadsTheirIndexesInPlace()
        {
            SorBuilder b = SorBuilder.StartPointWithTwoEvents();
            b.CursorIndex = 123;
            b.FreeMarkers = new[] { 1, 2, 3, 4, 5, 6 };

            var an = Read(b.Build()).YSAnalysisParamsBlock;

            // The AnalysisParams flags are 2-byte bools, each followed by its index list. The
            // trailing string still reading "2PA\0" means exactly the six free markers were
            // consumed.
            Assert.Equal(123, an.cursorIndex);
            Assert.Equal(b.FreeMarkers, an.freeMarkerIndexes);
            Assert.Equal("2PA\0", an.eventListLossMeasurementTechnique);
        }

        // ===== Trace to display data =====

        [Fact]
        public void CreateWaveForm_StartPointTrace_BuildsSettingsEventsAndWaveData()
        {
            CWaveform w = Waveform(SorBuilder.StartPointWithTwoEvents());

            // Wavelength 13100 gives "1310nm", and range 100000 × 10 is the key for "2km".
            // Attenuation 2500 gives "2.50dB", backscatter 50000 gives "-50.00dB", and loss
            // threshold 50 gives "0.05dB". Return loss 60000 gives "60dB" and end of fiber 3000
            // gives "3dB".
            Assert.Equal(new[] { "1310nm", "2km", "100ns", "2.50dB", "1.46800", "-50.00dB", "0.05dB", "60dB", "3dB", "30s\0" },
                new[] { w.wavelength, w.rangeDistance, w.pulseWidth, w.attenuation, w.ior, w.backScatterLevel, w.spliceLoss, w.returnLoss, w.endOfFiber, w.averageNum });
            Assert.True(w.eventList.isStartPoint);
            Assert.Equal(10, w.eventList.startPointIndex);
            Assert.Equal(new[] { "1", "E" }, w.eventList.events.Select(e => e.eventNo));
            // Index 300 × 100 = 30000 file units, which is 300000 in K's units, divided by group
            // index 1.468.
            Assert.Equal(K * 300000 / 1.468, w.eventList.events[0].distance, 9);
            // Loss 300, reflectance -60000 and total loss 1300 in 0.001 dB become 0.3, +60.0 and
            // 1.3.
            Assert.Equal(new[] { 0.3, 60.0, 1.3, "SPLICE_LOSS_PLUS" as object }, Fields(w.eventList.events[0]));
            // E is at index 700, so 700000 × K / 1.468 ≈ 1.4295 km, formatted "1.430km". The start
            // point index 10 is not subtracted.
            Assert.Equal("1.430km", w.totalDistance);
            Assert.Equal("2.900dB", w.totalLoss);
            Assert.Equal(1000, w.waveData.Count);
            // AcquisitionRange 100000 × 10 = 1e6 K units gives the full display width. Each of the
            // 1000 samples then steps X by a thousandth of it.
            Assert.Equal(K * 1e6 / 1.468, w.distanceRangeMax, 9);
            Assert.Equal(w.distanceRangeMax / 1000, w.waveData[1].X, 12);
            Assert.Equal(30.0, w.waveData[0].Y, 9);      // (65535 - 35535) / 1000
            Assert.Equal(30.0, w.waveDataMax, 9);
        }

        [Fact]
        public void CreateWaveForm_RefEventFirstPoint_AddsReferenceEventWithSameReturnLossSign()
        {
            CWaveform w = Waveform(SorBuilder.RefEventWithThreeEvents());

            List<CEvent> events = w.eventList.events;
            // With RefEvent as the first point state, the first key event becomes the reference
            // event. It is labelled "R" rather than numbered.
            Assert.Same(w.eventList.refEvent, events[0]);
            Assert.Equal(new[] { "R", "1", "E" }, events.Select(e => e.eventNo));
            // Marker time 2000 ÷ 100 per sample = index 20.
            Assert.Equal(20, events[0].eventMarkers[M2]);
            Assert.Equal(K * 20000 / 1.468, events[0].distance, 9);
            // Reflectance -45 dB / -50 dB: R is negated like every other event (was +reflectance/1000 before the fix).
            Assert.Equal(new[] { 0.5, 45.0, 0.5, "REFLECTANCE" as object }, Fields(events[0]));
            Assert.Equal(new[] { 0.2, 50.0, 1.7, "SPLICE_LOSS_PLUS" as object }, Fields(events[1]));
            Assert.False(w.eventList.isStartPoint);

            // The user offset is the reference point here too.
            SorBuilder b = SorBuilder.RefEventWithThreeEvents();
            // TimeAt(5) = 500, which must map back to refPointIndex 5 and distance 5000 × K /
            // 1.468.
            b.UserOffset = b.TimeAt(5);
            CWaveform offset = Waveform(b);
            Assert.Equal(5, offset.eventList.refPointIndex);
            Assert.Equal(K * 5000 / 1.468, offset.refelencePointDistance, 9);
        }

        [Fact]
        public void CreateWaveForm_OtherFirstPointState_UsesUserOffsetAsReferencePoint()
        {
            SorBuilder b = SorBuilder.StartPointWithTwoEvents();
            // Any first point state other than StartPoint or RefEvent is treated as "other", so
            // the user offset sets the reference point.
            b.FirstPointState = "Manual";
            b.UserOffset = b.TimeAt(30);

            CWaveform w = Waveform(b);

            Assert.False(w.eventList.isStartPoint);
            Assert.Equal(30, w.eventList.refPointIndex);
            Assert.Equal(K * 30000 / 1.468, w.refelencePointDistance, 9);
            Assert.Equal(new[] { "1", "E" }, w.eventList.events.Select(e => e.eventNo));
            // The test expects M1 at 330, that is 30 indexes (the reference index) past M2 at 300,
            // although both markers were written at the same time.
            Assert.Equal(330, w.eventList.events[0].eventMarkers[M1]);
            Assert.Equal(300, w.eventList.events[0].eventMarkers[M2]);
        }

        [Theory]
        [InlineData("10", "2^10\0")]
        [InlineData("Auto", "Auto\0")]
        public void CreateWaveForm_IndexAveraging_ShowsPowerOfTwoUnlessAuto(string written, string shown)
        {
            SorBuilder b = SorBuilder.StartPointWithTwoEvents();
            b.TypeOfAverages = "Index";
            b.AveragingTime = written;

            // With Index averaging the written value is shown as a power of two. The exception is
            // "Auto", which passes through unchanged.
            Assert.Equal(shown, Waveform(b).averageNum);
        }

        [Fact]
        public void CreateWaveForm_WithoutVendorEventCodes_JudgesTypesFromTraceIncludingReflectiveRefEvent()
        {
            // EventParams revision 100 writes no event codes, so the event type must come from
            // losses and the trace. The spike at 21 covers samples 21 and 22, each raised by 10
            // dB.
            SorBuilder b = new SorBuilder { FirstPointState = SorBuilder.RefEvent, EventParamsRevision = 100, DataPoints = SorBuilder.Trace(1000, 21) };
            // R: M1 10 samples before M2, cursor (M2_Y2) on the reflective spike -> level rises > 0.1 dB.
            b.Events.Add(new SorBuilder.Event { Time = b.TimeAt(20), Markers = new[] { b.TimeAt(10), b.TimeAt(20), b.TimeAt(20), b.TimeAt(20), b.TimeAt(21) }, Loss = 500, Reflectance = -45000 });
            // Loss 200 is positive and -100 is negative, which gives SPLICE_LOSS_PLUS and
            // SPLICE_LOSS_MINUS.
            b.AddEvent(400, 200, -50000, 700).AddEvent(800, -100, -60000, 600);

            CWaveform w = Waveform(b);

            Assert.Equal(new[] { "REFLECTANCE", "SPLICE_LOSS_PLUS", "SPLICE_LOSS_MINUS" }, w.eventList.events.Select(e => e.eventType));
        }

        [Fact]
        public void CreateWaveForm_SplitterSearchOn_LossAboveThresholdIsSplitter()
        {
            // With no codes and splitter search on, an event's loss is compared with
            // SplitterThreshold.
            SorBuilder b = new SorBuilder { EventParamsRevision = 100, SplitterSearch = true, SplitterThreshold = 3000 };
            // A loss of 10000 (10 dB) exceeds the threshold of 3000 (3 dB).
            b.AddEvent(500, 10000, -60000, 10000);

            Assert.Equal("SPLITTER", Waveform(b).eventList.events[0].eventType);
        }

        [Fact]
        public void CreateWaveForm_Over4000Points_ThinsTo2000AndRescalesIndexes()
        {
            CWaveform w = Waveform(SorBuilder.LongTrace(10000));

            // 10000 samples is over the 4000 limit, so the trace is thinned to 2000, a factor of
            // 5.
            Assert.Equal(2000, w.waveData.Count);
            Assert.Equal(w.distanceRangeMax / 2000, w.waveData[1].X, 12);
            Assert.Equal(10, w.eventList.startPointIndex);                                   // 50 / 5
            // Events at 5000 and 9000 divided by 5 give 1000 and 1800.
            Assert.Equal(new[] { 1000, 1800 }, w.eventList.events.Select(e => e.eventMarkers[M2]));
            // Distance still uses index 5000: 5000 × 100 × 10 = 5e6 K units.
            Assert.Equal(K * 5e6 / 1.468, w.eventList.events[0].distance, 9);                // from the unthinned index
        }

        [Fact]
        public void CreateWaveForm_Exactly4000Points_IsNotThinned()
        {
            // The 4000-point limit is inclusive, so exactly 4000 samples stay unthinned.
            Assert.Equal(4000, Waveform(new SorBuilder { DataPoints = SorBuilder.Trace(4000) }).waveData.Count);
        }

        [Theory]
        [InlineData(20000u, "<40.000dB")]   // saturation 20 dB <= trace top 30 dB
        [InlineData(60000u, "40.000dB")]
        public void CreateWaveForm_TraceReachingSaturation_MarksTotalReturnLossAsBound(uint saturation, string totalRL)
        {
            SorBuilder b = SorBuilder.StartPointWithTwoEvents();
            b.SaturationLevel = saturation;

            // totalRL is OpticalReturnLoss 40000 as "40.000dB". It gets a "<" prefix when the
            // trace top (30 dB here) reaches the saturation level.
            Assert.Equal(totalRL, Waveform(b).totalRL);
        }

        [Fact]
        public void CreateWaveForm_NoEvents_ReportsZeroTotalLossAndNoDistance()
        {
            CWaveform w = Waveform(SorBuilder.NoEvents());

            Assert.Empty(w.eventList.events);
            Assert.Equal("0.000dB", w.totalLoss);
            // Total distance comes from the last event, so with no events it stays empty while
            // loss reads zero.
            Assert.Equal("", w.totalDistance);
        }

        [Fact]
        public void GetDecimatedDataPoints_SplitsUnevenlyAndKeepsPeakBlockMax()
        {
            // 10 samples into 4 blocks of 2,3,2,3: {1,2} {3,90,4} {5,6} {7,8,9}
            List<int> thinned = new CWaveformManager(null).GetDecimatedDataPoints(new List<int> { 1, 2, 3, 90, 4, 5, 6, 7, 8, 9 }, 4);

            // Each block yields its first sample, except the block holding the peak 90, which
            // yields 90.
            Assert.Equal(new[] { 1, 90, 5, 7 }, thinned);
        }

        // ===== conversions the display rests on =====

        [Fact]
        public void ConvertPicosecToDistanceValue_DividesTravelTimeByGroupIndexInRequestedUnit()
        {
            // 299792458 / 1e14 * 1468000 / 1.468 = 2.99792458 km
            Assert.Equal(2.99792458, COTDRConvert.ConvertPicosecToDistanceValue(1468000, 0, 146800, "km"), 9);
            // 1568000 minus offset 100000 leaves the same 1468000, and the result is converted to
            // miles at 0.621371192 per km.
            Assert.Equal(2.99792458 * 0.621371192, COTDRConvert.ConvertPicosecToDistanceValue(1568000, 100000, 146800, "mi"), 9);
            // index 100 at 1000 per sample from offset 0: 100000 * 2.99792458e-6 / 1.0
            Assert.Equal(0.299792458, COTDRConvert.ConvertEventDataIndexToDistanceValue(100, 0, 1000, 100000, "km"), 9);
            // A negative data index yields 0.0 instead of a negative distance.
            Assert.Equal(0.0, COTDRConvert.ConvertEventDataIndexToDistanceValue(100, -1, 1000, 100000, "km"));
        }

        [Theory]
        [InlineData(1000, 1000, 6999, 5)]        // (6999 - 1000) / 1000 floors to 5
        [InlineData(1000, 0, 6999, -1)]          // no sampling interval
        [InlineData(5000, 1000, 1000, -1)]       // before the acquisition offset
        [InlineData(0, 1, 256000, -1)]           // past the 256000-point buffer
        public void ConvertTimeToWaveDataIndex_ReturnsMinusOneOutsideTheTrace(int offset, int interval, int time, int index)
        {
            Assert.Equal(index, COTDRConvert.ConvertTimeToWaveDataIndex(offset, interval, time));
        }

        [Fact]
        public void SettingStrings_SwitchUnitsAtTheirThresholds()
        {
            // 13105 tenths of a nm is truncated to 1310, not rounded.
            Assert.Equal("1310nm", COTDRConvert.ConvertWavelengthValueToString(13105));
            Assert.Equal("999ns", COTDRConvert.ConvertPulseWidthValueToString(999));
            // 1500 ns switches to microseconds and is truncated to "1us".
            Assert.Equal("1us", COTDRConvert.ConvertPulseWidthValueToString(1500));
            Assert.Equal("500m", COTDRConvert.ConvertRangeDistanceTypeToString(5));
            Assert.Equal("2km", COTDRConvert.ConvertRangeDistanceTypeToString(25));
            Assert.Equal(100, COTDRConvert.ConvertFileDistanceValueToPicosecType(500000));
            // A value that is not a known range key throws KeyNotFoundException instead of
            // returning a default.
            Assert.Throws<KeyNotFoundException>(() => COTDRConvert.ConvertPicosecToDistanceRange(123));
        }

        // ===== helpers =====

        private static CSorVer2 Read(byte[] bytes)
        {
            CSorVer2 sor = new CSorVer2();
            Assert.True(new CSorFileReader(bytes).ReadSor(ref sor));
            return sor;
        }

        private static CWaveform Waveform(SorBuilder b)
        {
            CWaveform w = new CWaveform();
            CultureInfo saved = CultureInfo.CurrentCulture;
            // The display strings are formatted with the current culture. Invariant culture keeps
            // '.' as the decimal mark for the expected strings, and the finally block restores the
            // caller's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try { new CWaveformManager(Read(b.Build())).createWaveForm(ref w); }
            finally { CultureInfo.CurrentCulture = saved; }
            return w;
        }

        private static object[] Fields(CEvent e)
        {
            // Rounding to 6 places lets results such as 300 / 1000.0 compare exactly with literals
            // like 0.3.
            return new object[] { Math.Round(e.spliceLoss, 6), Math.Round(e.returnLoss, 6), Math.Round(e.cumulateLoss, 6), e.eventType };
        }

        private static byte[] Defective(string defect)
        {
            SorBuilder b = SorBuilder.StartPointWithTwoEvents();
            // Count overrides change the DataPts header, so they are set before Build. The other
            // defects patch the finished bytes.
            if (defect == "negative data point count") b.DataPointCountOverride = -1;
            if (defect == "data point count past end of file") b.DataPointCountOverride = int.MaxValue;
            byte[] bytes = b.Build();
            switch (defect)
            {
                case "file does not start with Map": bytes[0] = (byte)'N'; break;
                // The first "GenParams\0" is its Map entry. Skipping the 10-byte id reaches the
                // entry's 2-byte revision, which is zeroed.
                case "map revision 0": bytes[IndexOf(bytes, "GenParams", 1) + 10] = 0; bytes[IndexOf(bytes, "GenParams", 1) + 11] = 0; break;
                // The second occurrence is the block itself. Changing its first byte makes its id
                // differ from the Map entry.
                case "block id differs from map order": bytes[IndexOf(bytes, "FxdParams", 2)] = (byte)'X'; break;
                case "map size differs from block":
                    // Skipping id (10) and revision (2) reaches the entry's 4-byte size. Adding 2
                    // makes it disagree with the real block length.
                    int at = IndexOf(bytes, "FxdParams", 1) + 12;    // map entry: id(10) revision(2) size(4)
                    BitConverter.GetBytes(BitConverter.ToInt32(bytes, at) + 2).CopyTo(bytes, at);
                    break;
                // Dropping the last byte cuts the 2-byte CRC that follows the "Cksum\0" id.
                case "checksum block cut short": Array.Resize(ref bytes, bytes.Length - 1); break;
            }
            return bytes;
        }

        /// <summary>Offset of the n-th (1-based) "id\0" in the file: the 1st is the map entry, the 2nd the block itself.</summary>
        private static int IndexOf(byte[] bytes, string id, int occurrence)
        {
            byte[] pattern = Encoding.ASCII.GetBytes(id + "\0");
            for (int i = 0, seen = 0; i <= bytes.Length - pattern.Length; i++)
            {
                // A position matches when every pattern byte agrees. seen counts matches only
                // until the requested occurrence is reached.
                if (pattern.Where((c, j) => bytes[i + j] == c).Count() == pattern.Length && ++seen == occurrence) return i;
            }
            throw new ArgumentException(id + " #" + occurrence + " not found");
        }
    }
}
