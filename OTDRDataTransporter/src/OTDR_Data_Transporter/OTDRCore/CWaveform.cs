/*
 * Holds one trace's display-ready values, which createWaveForm in CWaveformManager fills from a
 * parsed file: GUI settings as unit-suffixed strings, the plot points with their axis bounds, the
 * event list and the loss and distance totals. The constructor gives every string an empty value
 * and creates both lists, so a new instance can be bound or filled straight away.
 */
using System.Collections.Generic;

namespace OTDR_Data_Transporter.OTDRCore
{
    /// <summary>
    /// Display-ready result of one trace: settings are formatted strings, plot data and events are
    /// ready for the chart.
    /// </summary>
    public class CWaveform
    {
        public CWaveform()
        {
            fileName = "";
            unitOfDistance = "";
            numOfDataPoints = 0;
            wavelength = "";
            rangeDistance = "";
            pulseWidth = "";
            attenuation = "";
            typeOfAverage = "";
            averageNum = "";
            ior = "";
            backScatterLevel = "";
            spliceLoss = "";
            returnLoss = "";
            endOfFiber = "";
            totalRL = "";
            totalLoss = "";
            totalDistance = "";
            isAnalysisOn = false;
            analysis1to2Db = "";
            analysis1to2Km = "";
            analysis1to2Unit = "";
            waveData = new List<OxyPlot.DataPoint>();
            // createWaveForm sets flags on this list and adds events to it without creating it, so
            // it must exist before that call.
            eventList = new CEventList();
            waveDataMax = 0;
            waveDataMin = 0;
            drawDbMax = 0;
            drawDbLen = 0;
            distanceRangeMax = 0;
            distanceRangeMin = 0;
            distanceStart = 0;
            distanceLen = 0;
            refelencePointDistance = 0;
        }

        public string fileName { get; set; }
        public string unitOfDistance { get; set; }
        public int numOfDataPoints { get; set; }

        // GUI上の項目
        public string wavelength { get; set; }
        public string rangeDistance { get; set; }
        public string pulseWidth { get; set; }
        public string attenuation { get; set; }
        public string typeOfAverage { get; set; }
        public string averageNum { get; set; }
        public string ior { get; set; }
        public string backScatterLevel { get; set; }
        public string spliceLoss { get; set; }
        public string returnLoss { get; set; }
        public string endOfFiber { get; set; }

        /// <summary>
        /// Highest Y among the plotted points, so when a trace is thinned it comes only from the
        /// kept points; createWaveForm always sets the minimum to 0.
        /// </summary>
        public double waveDataMax { get; set; }
        public double waveDataMin { get; set; }

        //------------------------------------
        // 通常波形描画用のデータ
        public double drawDbMax { get; set; }
        public double drawDbLen { get; set; }

        public double distanceRangeMax { get; set; }
        public double distanceRangeMin { get; set; }

        //------------------------------------
        // 拡大波形描画用のデータ
        public double distanceStart { get; set; }
        public double distanceLen { get; set; }

        //------------------------------------
        // 描画用データ
        public List<OxyPlot.DataPoint> waveData { get; set; }
        /// <summary>
        /// For traces over 4000 samples, the M2 markers and the start or reference index in here
        /// are rescaled to positions in the thinned waveData.
        /// </summary>
        public CEventList eventList { get; set; }
        /// <summary>
        /// Set from the user offset unless the first point is StartPoint.
        /// </summary>
        public double refelencePointDistance { get; set; }

        /// <summary>
        /// Gets a leading "&lt;" when the highest dB level after the reference point reaches the
        /// saturation level.
        /// </summary>
        public string totalRL { get; set; }
        public string totalLoss { get; set; }
        /// <summary>
        /// Set only from a last key event, so with no key events it stays empty while totalLoss
        /// reads "0.000dB".
        /// </summary>
        public string totalDistance { get; set; }

        //------------------------------------
        // 解析1to2データ
        public bool isAnalysisOn { get; set; }
        public string analysis1to2Db { get; set; }
        public string analysis1to2Km { get; set; }
        public string analysis1to2Unit { get; set; }
    }
}
