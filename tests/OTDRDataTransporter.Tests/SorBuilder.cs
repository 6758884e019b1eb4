using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OTDRDataTransporter.Tests
{
    /// <summary>
    /// Writes SOR v2 bytes in exactly the layout CSorFileReader reads: Map, GenParams, FxdParams,
    /// KeyEvents, DataPts, WelbetorSpecial (own map + AnalysisParams, EventParams, AcqParams), Cksum.
    /// All integers little-endian; strings are ASCII + NUL; bools are 2-byte shorts.
    /// Units follow the file: times in 100 ps (one data point = DataSpacing / 10000 of them),
    /// losses / reflectances / thresholds in 0.001 dB, group index x100000, wavelength in 0.1 nm.
    /// </summary>
    public sealed class SorBuilder
    {
        public const string StartPoint = "StartPoint", RefEvent = "RefEvent";

        public sealed class Event
        {
            public int Time;                    // time of travel (100 ps)
            public int[] Markers = new int[5];  // marker locations M1, Y3, Y2, M3, M2_Y2 (100 ps)
            public short Loss;                  // 0.001 dB
            public int Reflectance;             // 0.001 dB, negative (-45000 = -45 dB)
            public short UnitLoss;              // lead-in fiber attenuation, 0.001 dB/km
            public int TotalLoss;               // vendor cumulative loss, 0.001 dB
            public int SectionIor = 146800;     // vendor per-event group index x100000
            public int Code;                    // vendor event code (COTDRConvert.EVENT_CODE), EventParams rev >= 101
        }

        // ---- knobs ----
        public List<int> DataPoints = Trace(1000);      // raw samples; dB = (65535 - raw) / ScaleFactor
        public int? DataPointCountOverride;              // count written in DataPts header (null = DataPoints.Count)
        public short ScaleFactor = 1000;
        public List<Event> Events = new List<Event>();
        public string FirstPointState = StartPoint;      // written NUL-terminated; anything else = "other"
        public int StartingPointIndex;
        public int UserOffset;                           // GenParams user offset (100 ps), the reference point
        public string CableId = "CABLE-1", FiberId = "FIBER-1";
        public short Wavelength = 13100;                 // 0.1 nm -> "1310nm"
        public short PulseWidth = 100;                   // ns
        public int AcquisitionRange = 100000;            // 100 ps; x10 must be a COTDRConvert range key -> "2km"
        public int AcquisitionOffset;                    // 100 ps
        public int DataSpacing = 1000000;                // 100 ps per 10000 points -> 100 per point
        public int GroupIndex = 146800;
        public string UnitsOfDistance = "km";
        public ushort LossThreshold = 50, EndOfFiberThreshold = 3000;      // FxdParams
        public ushort Backscatter = 50000;                                 // AnalysisParams, shown as -50.00dB
        public uint ReturnLossThreshold = 60000, SaturationLevel = 60000;  // AnalysisParams
        public uint SplitterThreshold = 3000; public bool SplitterSearch;  // AnalysisParams rev >= 101
        public uint SplitterLossThreshold = 2500, UnitLossThreshold = 400, TotalLossThreshold = 20000, ConnectorLossThreshold = 750;
        public int? CursorIndex; public int[] FreeMarkers;                 // optional AnalysisParams fields (null = off)
        public int Attenuation = 2500;                                     // AcqParams, 0.001 dB
        public string TypeOfAverages = "Time", AveragingTime = "30s";
        public short BoardTemperature = 35; public ushort PonMode = 1; public int NoiseStartPoint = 900;
        public List<int> Divisions = new List<int>();                      // AcqParams rev >= 104
        public ushort OpticalReturnLoss = 40000;
        public bool IncludeVendorBlock = true;
        public short AnalysisRevision = 104, EventParamsRevision = 101, AcqRevision = 104;   // 100..104

        /// <summary>Time of travel (100 ps) of a data point index.</summary>
        public int TimeAt(int index) { return AcquisitionOffset + index * (DataSpacing / 10000); }

        /// <summary>Adds an event at a data index; all five markers sit on the event itself.</summary>
        public SorBuilder AddEvent(int index, short loss, int reflectance, int totalLoss, int code = 0)
        {
            int t = TimeAt(index);
            Events.Add(new Event { Time = t, Markers = new[] { t, t, t, t, t }, Loss = loss, Reflectance = reflectance, TotalLoss = totalLoss, Code = code });
            return this;
        }

        /// <summary>Linear trace from 30 dB down to 5 dB, with a 10 dB reflective spike (2 samples) at each given index.</summary>
        public static List<int> Trace(int count, params int[] spikes)
        {
            List<int> raw = Enumerable.Range(0, count).Select(i => 65535 - 30000 + (int)(25000L * i / count)).ToList();
            foreach (int s in spikes) for (int i = s; i < Math.Min(s + 2, count); i++) raw[i] -= 10000;
            return raw;
        }

        // ---- presets ----
        /// <summary>RefEvent first point; events R@20 (-45 dB), 1@400 (-50 dB), E@800 (-14 dB).</summary>
        public static SorBuilder RefEventWithThreeEvents()
        {
            SorBuilder b = new SorBuilder { FirstPointState = RefEvent, DataPoints = Trace(1000, 20, 400, 800) };
            return b.AddEvent(20, 500, -45000, 500, 1).AddEvent(400, 200, -50000, 1700, 2).AddEvent(800, 0, -14000, 3200, 1);
        }

        /// <summary>StartPoint first point (index 10); events 1@300, E@700.</summary>
        public static SorBuilder StartPointWithTwoEvents()
        {
            SorBuilder b = new SorBuilder { FirstPointState = StartPoint, StartingPointIndex = 10, DataPoints = Trace(1000, 700) };
            return b.AddEvent(300, 300, -60000, 1300, 2).AddEvent(700, 0, -14000, 2900, 1);
        }

        /// <summary>StartPoint (index 50) trace over the 4000-point display limit, range "20km"; events 1@points/2, E@points*9/10.</summary>
        public static SorBuilder LongTrace(int points = 10000)
        {
            SorBuilder b = new SorBuilder { StartingPointIndex = 50, AcquisitionRange = 1000000, DataPoints = Trace(points, points * 9 / 10) };
            return b.AddEvent(points / 2, 300, -60000, 1300, 2).AddEvent(points * 9 / 10, 0, -14000, 2900, 1);
        }

        public static SorBuilder NoEvents() { return new SorBuilder(); }

        public static SorBuilder WithoutVendorBlock()
        {
            SorBuilder b = StartPointWithTwoEvents();
            b.IncludeVendorBlock = false;
            return b;
        }

        // ---- writing ----
        public string WriteTo(string path) { File.WriteAllBytes(path, Build()); return path; }

        public byte[] Build()
        {
            var blocks = new List<KeyValuePair<string, byte[]>>
            {
                Block("GenParams", w => w.Fixed("EN", 2).Str(CableId).Str(FiberId).U16(652).U16(Wavelength / 10)
                    .Str("A-END").Str("B-END").Str("").Fixed("BC", 2).I32(UserOffset).I32(0).Str("operator").Str("built by SorBuilder")),
                Block("FxdParams", w => w.I32(1500000000).Fixed(UnitsOfDistance, 2).U16(Wavelength).I32(AcquisitionOffset).I32(0)
                    .U16(1).U16(PulseWidth).I32(DataSpacing).I32(DataPoints.Count).I32(GroupIndex).U16(-800).I32(1 << 16).U16(30)
                    .I32(AcquisitionRange).I32(0).I32(0).U16(25000).U16(1000).U16(0).U16(LossThreshold).U16(40000)
                    .U16(EndOfFiberThreshold).Fixed("ST", 2).I32(0).I32(0).I32(0).I32(0)),
                Block("KeyEvents", KeyEvents),
                Block("DataPts", w =>
                {
                    w.I32(DataPointCountOverride ?? DataPoints.Count).U16(1).I32(DataPoints.Count).U16(ScaleFactor);
                    foreach (int p in DataPoints) w.U16(p);
                }),
            };
            if (IncludeVendorBlock) blocks.Add(Block("WelbetorSpecial", Vendor));
            blocks.Add(new KeyValuePair<string, byte[]>("Cksum", new byte[8]));    // filled in below

            W file = MapOf("Map", 200, blocks, w => w.U16(200));
            foreach (var b in blocks.Take(blocks.Count - 1)) file.Bytes(b.Value);
            byte[] head = file.Str("Cksum").ToArray();
            return new W().Bytes(head).U16(Crc16(head)).ToArray();
        }

        private void KeyEvents(W w)
        {
            w.U16(Events.Count);
            for (int i = 0; i < Events.Count; i++)
            {
                Event e = Events[i];
                w.U16(i + 1).I32(e.Time).U16(e.UnitLoss).U16(e.Loss).I32(e.Reflectance).Fixed(e.Code == 1 ? "1F9999" : "0F9999", 6).Fixed("LS", 2);
                foreach (int m in e.Markers) w.I32(m);
                w.Str("");
            }
            w.I32(Events.Count > 0 ? Events[Events.Count - 1].TotalLoss : 0).I32(0).I32(DataPoints.Count > 0 ? TimeAt(DataPoints.Count - 1) : 0)
             .U16(OpticalReturnLoss).I32(0).I32(0);
        }

        private void Vendor(W w)
        {
            var subs = new List<KeyValuePair<string, byte[]>>
            {
                Block("AnalysisParams", a =>
                {
                    int rev = AnalysisRevision;
                    a.U16(Backscatter).I32(SaturationLevel).I32(20000).I32(ReturnLossThreshold).U16(1).I32(LossThreshold).I32(ReturnLossThreshold)
                     .Str(FirstPointState).I32(StartingPointIndex).Bool(CursorIndex.HasValue);
                    if (CursorIndex.HasValue) a.I32(CursorIndex.Value);
                    a.Str("2PA").Bool(FreeMarkers != null);
                    if (FreeMarkers != null) foreach (int m in FreeMarkers) a.I32(m);
                    a.Str("2PA");
                    if (rev >= 101) a.I32(SplitterThreshold).Bool(SplitterSearch);
                    if (rev >= 102) a.I32(SplitterLossThreshold);
                    if (rev >= 103) a.I32(UnitLossThreshold).I32(TotalLossThreshold);
                    if (rev >= 104) a.I32(ConnectorLossThreshold);
                }),
                Block("EventParams", a =>
                {
                    a.U16(Events.Count);
                    foreach (Event e in Events) a.I32(e.SectionIor).I32(e.TotalLoss);
                    if (EventParamsRevision >= 101) foreach (Event e in Events) a.I32(e.Code);
                }),
                Block("AcqParams", a =>
                {
                    a.Str("Manual").Str("Hi-Reflection").Bool(false).Bool(false).Str("Normal").Bool(false).I32(Attenuation).Bool(true).Bool(false)
                     .Str(TypeOfAverages).Str(AveragingTime).Bool(false);
                    if (AcqRevision >= 101) a.U16(BoardTemperature).U16(BoardTemperature + 5).I32(100);
                    if (AcqRevision >= 102) a.U16(PonMode).U16(2);
                    if (AcqRevision >= 103) a.I32(NoiseStartPoint);
                    if (AcqRevision >= 104) { a.U16(Divisions.Count); foreach (int d in Divisions) a.U16(d); }
                }),
            };
            short[] revisions = { AnalysisRevision, EventParamsRevision, AcqRevision };
            int k = 0;
            // Outer ReadSorBlock already consumed the "WelbetorSpecial\0" id, so the inner map starts at its revision.
            W map = MapOf(null, 100, subs, x => x.U16(revisions[k++]));
            w.Bytes(map.ToArray());
            foreach (var s in subs) w.Bytes(s.Value);
        }

        /// <summary>Map header + entries. Entry count includes the map itself; the size covers header and entries.</summary>
        private static W MapOf(string id, int revision, List<KeyValuePair<string, byte[]>> blocks, Action<W> entryRevision)
        {
            int size = (id == null ? 0 : id.Length + 1) + 8 + blocks.Sum(b => b.Key.Length + 1 + 6);
            W w = new W();
            if (id != null) w.Str(id);
            w.U16(revision).I32(size).U16(blocks.Count + 1);
            foreach (var b in blocks) { w.Str(b.Key); entryRevision(w); w.I32(b.Value.Length); }
            return w;
        }

        private static KeyValuePair<string, byte[]> Block(string id, Action<W> body)
        {
            W w = new W().Str(id);
            body(w);
            return new KeyValuePair<string, byte[]>(id, w.ToArray());
        }

        /// <summary>CRC-16/CCITT (poly 0x1021, init 0xFFFF) over everything before the checksum value.</summary>
        private static int Crc16(byte[] data)
        {
            int crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++) crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return crc;
        }

        /// <summary>Little-endian byte sink.</summary>
        private sealed class W
        {
            private readonly MemoryStream m_s = new MemoryStream();
            public W U16(int v) { m_s.WriteByte((byte)v); m_s.WriteByte((byte)(v >> 8)); return this; }
            public W I32(long v) { for (int i = 0; i < 4; i++) m_s.WriteByte((byte)(v >> (8 * i))); return this; }
            public W Bool(bool v) { return U16(v ? 1 : 0); }
            public W Str(string v) { return Fixed(v + "\0", v.Length + 1); }
            public W Fixed(string v, int n) { for (int i = 0; i < n; i++) m_s.WriteByte(i < v.Length ? (byte)v[i] : (byte)' '); return this; }
            public W Bytes(byte[] b) { m_s.Write(b, 0, b.Length); return this; }
            public byte[] ToArray() { return m_s.ToArray(); }
        }
    }
}
