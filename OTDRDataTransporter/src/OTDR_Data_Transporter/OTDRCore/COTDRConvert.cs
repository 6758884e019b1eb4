/*
 * Static conversions from raw OTDR file fields to display values: scaled times become distances
 * through the group index, acquisition ranges become range types and labels, wavelengths and pulse
 * widths become strings, and times map to and from sample indices. Lookups go through fixed
 * dictionaries, so a key outside a table makes the call throw KeyNotFoundException, while the
 * index conversions return -1 instead of throwing.
 */
using System.Collections.Generic;

namespace OTDR_Data_Transporter.OTDRCore
{
    public class COTDRConvert
    {
        /// <summary>
        /// Member values double as slot indices into an event's marker array; M2 is slot 5.
        /// </summary>
        public enum EVENTMARKER_TYPE
        {
            M1 = 0,
            Y3,
            Y2,
            M3,
            M2_Y2,
            M2,
        }

        public enum EVENT_CODE
        {
            UNKNOWN = 0,
            REFLECTANCE,
            SPLICE_LOSS_PLUS,
            SPLICE_LOSS_MINUS,
            BENDING,
            SPLITTER,
            DOUBLE_REFLECTANCE,
        }

        public static readonly int KOUSOKU = 299792458;

        /// <summary>
        /// A stored group index of 146800 divides to 1.468.
        /// </summary>
        public static readonly int GROUPINDEX_VALUE = 100000;       // 分母
        public static readonly double DELETE_DECIMALPOINT = 100000000;

        public static readonly double MMETER_TO_KM = DELETE_DECIMALPOINT * 1000 * 1000;

        /// <summary>
        /// Exclusive upper bound for sample indices returned by ConvertTimeToWaveDataIndex.
        /// </summary>
        public static readonly int WAVEDATA_POINT_NUM_MAX = 256000;

        /// <summary>
        /// Raw samples are subtracted from this to invert the trace before dividing by the scale
        /// factor.
        /// </summary>
        public static readonly int USHRT_MAX = 65535;

        // 距離単位
        private static readonly Dictionary<string, double> DISTANCE_TYPE = new Dictionary<string, double>
        {
            { "km", 1.0 },
            { "mi", 0.621371192 },
            { "kf", 3.280839895 },
        };

        /// <summary>
        /// Keys are acquisition ranges already multiplied by 10; values are range types that
        /// ConvertRangeDistanceTypeToString turns into labels.
        /// </summary>
        private static readonly Dictionary<int, int> DISTANCE_RANGE = new Dictionary<int, int>
        {
            { 50000, 1 },
            { 100000, 2 },
            { 250000, 5 },
            { 500000, 10 },
            { 1000000, 20 },
            { 2500000, 50 },
            { 5000000, 100 },
            { 10000000, 200 },
            { 15000000, 300 },
            { 20000000, 400 },
            { 25000000, 500 },
            { 50000000, 1000 },
            { 100000000, 2000 },
            { 128000000, 2560 },
            { 150000000, 3000 },
            { 200000000, 4000 },
            { 256000000, 5120 },
        };

        private static readonly Dictionary<int, string> EVENT_TYPE = new Dictionary<int, string>
        {
            { (int) EVENT_CODE.UNKNOWN, "UNKNOWN" },
            { (int) EVENT_CODE.REFLECTANCE, "REFLECTANCE" },
            { (int) EVENT_CODE.SPLICE_LOSS_PLUS, "SPLICE_LOSS_PLUS" },
            { (int) EVENT_CODE.SPLICE_LOSS_MINUS, "SPLICE_LOSS_MINUS" },
            { (int) EVENT_CODE.BENDING, "BENDING" },
            { (int) EVENT_CODE.SPLITTER, "SPLITTER" },
            { (int) EVENT_CODE.DOUBLE_REFLECTANCE, "DOUBLE_REFLECTANCE" },
        };

        /// <summary>
        /// 任意時間単位の距離値へ変換する。
        /// </summary>
        /// <param name="oneWaySec"></param>
        /// <param name="refSec"></param>
        /// <param name="groupIndex"></param>
        /// <param name="unitOfDistance">取得したい距離単位</param>
        /// <returns>距離値</returns>
        public static double ConvertPicosecToDistanceValue(int oneWaySec, int refSec, int groupIndex, string unitOfDistance)
        {
            double ior = ((double)groupIndex) / GROUPINDEX_VALUE;
            // Example: groupIndex 146800 gives 1.468, so a time difference of 1,000,000 in km
            // gives 2.99792458 / 1.468 ≈ 2.042, and in mi about 1.269. unitOfDistance must match a
            // DISTANCE_TYPE key exactly.
            return KOUSOKU / MMETER_TO_KM
                         * ((oneWaySec - refSec) / ior)
                         * DISTANCE_TYPE[unitOfDistance];
        }

        /// <summary>
        /// 表示レンジtypeを算出する。
        /// </summary>
        /// <param name="acquisitionRange"></param>
        /// <returns>表示レンジtype</returns>
        public static int ConvertPicosecToDistanceRange(int acquisitionRange)
        {
            return DISTANCE_RANGE[acquisitionRange];
        }

        /// <summary>
        /// Multiplies by 10 first, so a file value of 5000 looks up 50000 and returns 1.
        /// </summary>
        public static int ConvertFileDistanceValueToPicosecType(int fileAcquisitionRange)
        {
            return DISTANCE_RANGE[fileAcquisitionRange * 10];
        }

        public static string ConvertWavelengthValueToString(int wavelength)
        {
            // Integer division truncates, so 13105 becomes 1310nm.
            return (wavelength / 10) + "nm";
        }

        public static string ConvertRangeDistanceTypeToString(int distanceRange)
        {
            string txt = "";
            // Types below 10 count hundreds of metres, the rest tenths of kilometres with
            // truncation: 5 gives 500m, 20 gives 2km, 2560 gives 256km.
            if(distanceRange < 10) {
                txt = (distanceRange * 100) + "m";
            } else {
                txt = (distanceRange / 10) + "km";
            }
            return txt;
        }

        public static string ConvertPulseWidthValueToString(int pulseWidth)
        {
            string txt = "";
            if(pulseWidth < 1000) {
                txt = pulseWidth + "ns";
            } else {
                // Truncates to whole microseconds, so 2500 gives 2us.
                txt = (pulseWidth / 1000) + "us";
            }
            return txt;
        }

        public static int ConvertTimeToWaveDataIndex(int acqOffset, int samplingInterval, int locationTime)
        {
            int index = -1;
            if(acqOffset >= 0 && samplingInterval > 0 && locationTime >= 0) {
                // Example: offset 0, interval 20, time 1000 gives 50. Division truncates toward
                // zero, so a time less than one interval before the offset still yields 0 rather
                // than -1.
                index = (locationTime - acqOffset) / samplingInterval;
            }

            // Also rejects computed indices outside 0 to 255999.
            if(index < 0 || index >= WAVEDATA_POINT_NUM_MAX) {
                index = -1;
            }

            return index;
        }

        public static int ConvertDataIndexToTime(int acqOffset, int samplingInterval, int dataPointIndex)
        {
            int time = -1;
            if(acqOffset >= 0 && samplingInterval > 0) {
                // The index is not range-checked here; a negative index gives a time before the
                // offset.
                time = acqOffset + samplingInterval * dataPointIndex;
            }

            return time;
        }

        public static double ConvertEventDataIndexToDistanceValue(int eventDataIndex, int acqOffset, int samplingInterval, int groupIndex, string unitOfDistance)
        {
            // Data Pointsを時間に変換する
            int time = ConvertDataIndexToTime(acqOffset, samplingInterval, eventDataIndex);
            // Invalid parameters therefore map to distance 0 instead of carrying -1 forward.
            if(-1 == time) {
                time = 0;
            }

            // Measured from time zero, not from the acquisition offset, because refSec is 0.
            return ConvertPicosecToDistanceValue(time, 0, groupIndex, unitOfDistance);
        }

        public static string ConvertEventCodeValueToEventCode(int value)
        {
            // Throws KeyNotFoundException for codes outside 0 to 6.
            return EVENT_TYPE[value];
        }
    }
}
