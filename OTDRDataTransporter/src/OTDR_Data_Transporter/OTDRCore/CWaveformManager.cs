/*
 * Turns a parsed SOR file (CSorVer2) into a CWaveform for display: createWaveForm formats
 * acquisition and analysis settings as strings, builds the event list from the key-event blocks,
 * converts raw samples into distance/dB plot points and sets total loss and return-loss text.
 * Traces longer than 4000 samples go through GetDecimatedWaveData, which cuts them to 2000 points
 * and rescales the already built event indices into the shortened trace, so events must be created
 * first. JudgeEventType classifies an event from raw samples when the file carries no event codes.
 * The file object is only read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using OTDR_Data_Transporter.SORFileIO;

namespace OTDR_Data_Transporter.OTDRCore
{
    public class CWaveformManager
    {
        /// <summary>
        /// Source of every value this class reads; set once by the constructor.
        /// </summary>
        private CSorVer2 m_sorVer2;

        public CWaveformManager(CSorVer2 sorVer2)
        {
            this.m_sorVer2 = sorVer2;
        }

        /// <summary>
		/// 波長、レンジ、パルス幅、減衰、平均化、IoRなどを
        /// 文字列変換して保持する。
        /// イベント情報と描画用の波形データを作成する。
		/// </summary>
		/// <param name="waveform"></param>
		public void createWaveForm(ref CWaveform waveform)
        {
            // GUIに設定する値
            string wavelength = COTDRConvert.ConvertWavelengthValueToString(m_sorVer2.fixedParamsBlock.actualWavelength);
            // Scales the acquisition range by 10 before the table lookup: 5000000 becomes key
            // 50000000, type 1000, label 100km. A range missing from the table throws.
            string rangeDistance = COTDRConvert.ConvertRangeDistanceTypeToString(COTDRConvert.ConvertPicosecToDistanceRange(m_sorVer2.fixedParamsBlock.acquisitionRange * 10));
            string pulseWidth = COTDRConvert.ConvertPulseWidthValueToString(m_sorVer2.fixedParamsBlock.pulseWidth);
            // Stored in thousandths: 5000 is shown as 5.00dB.
            double attenuation = m_sorVer2.YSAcqParamsBlock.attenuation / 1000.0;
            string typeOfAverage = m_sorVer2.YSAcqParamsBlock.typeOfAverages;

            string averageNum = "";
            // Parsed strings are compared including their trailing NUL. For Index averaging the
            // averaging value is prefixed with 2^ unless it is Auto; any other averaging type
            // shows the value as stored.
            if("Index\0" == typeOfAverage) {
                averageNum = m_sorVer2.YSAcqParamsBlock.averagingTime;
                if("Auto\0" != averageNum) {
                    averageNum = "2^" + averageNum;
                }
            } else {
                averageNum = m_sorVer2.YSAcqParamsBlock.averagingTime;
            }

            double ior = m_sorVer2.fixedParamsBlock.groupIndex / (double)COTDRConvert.GROUPINDEX_VALUE;
            // Dividing by a negative number flips the stored sign before formatting.
            double backScatterLevel = m_sorVer2.YSAnalysisParamsBlock.backscatterCoefficient / -1000.0;
            double spliceLoss = m_sorVer2.fixedParamsBlock.lossThreshold / 1000.0;
            double returnLoss = m_sorVer2.YSAnalysisParamsBlock.reflectanceThreshold / 1000.0;
            double endOfFiber = m_sorVer2.fixedParamsBlock.endOfFiberThreshold / 1000.0;

            // GUIに設定する値
            waveform.wavelength = wavelength;
            waveform.rangeDistance = rangeDistance;
            waveform.pulseWidth = pulseWidth;
            waveform.attenuation = attenuation.ToString("F2") + "dB";
            waveform.typeOfAverage = typeOfAverage;
            waveform.averageNum = averageNum;
            waveform.ior = ior.ToString("F5");
            waveform.backScatterLevel = backScatterLevel.ToString("F2") + "dB";
            waveform.spliceLoss = spliceLoss.ToString("F2") + "dB";
            // F0 rounds to whole dB, so 40.6 shows as 41dB.
            waveform.returnLoss = returnLoss.ToString("F0") + "dB";
            waveform.endOfFiber = endOfFiber.ToString("F0") + "dB";

            // 波形データ算出用のパラメータ
            int acquisitionRange_10ps = m_sorVer2.fixedParamsBlock.acquisitionRange * 10;
            int acqOffset = m_sorVer2.fixedParamsBlock.acquisitionOffset;
            int groupIndex = m_sorVer2.fixedParamsBlock.groupIndex;
            string unitOfDistance = m_sorVer2.fixedParamsBlock.unitsOfDistance;
            // Full x-axis extent in the file's own unit; every plot point built below lies in [0,
            // this).
            double distanceRangeMax = COTDRConvert.ConvertPicosecToDistanceValue(acquisitionRange_10ps, acqOffset, groupIndex, unitOfDistance);
            List<int> dataForScaleFactor = m_sorVer2.dataPointsBlock.dataForScaleFactor;
            double scaleFactor = m_sorVer2.dataPointsBlock.scaleFactor;
            int dataCount = dataForScaleFactor.Count;

            int acquisitionOffset_10ps = m_sorVer2.fixedParamsBlock.acquisitionOffset * 10;
            // dataSpacing / 10000 is truncated before multiplying by 10, so 255600 gives 250.
            // Spacings under 10000 give 0, which makes every time-to-index conversion return -1.
            int samplingInterval_10ps = (int)(m_sorVer2.fixedParamsBlock.dataSpacing / 10000.0) * 10;       // 10ps刻みになっていないと再現波形が安定しない

            // 波形データとイベント情報をCEventListにセットして、
            // 呼出し元のGUI部に渡しておく。
            // 参照ポイントおよびスタートポイントの値を取得する。
            string firstPointState = m_sorVer2.YSAnalysisParamsBlock.firstPointState;
            bool isStartPoint = false;
            int startPointIndex = 0;
            int refPointIndex = 0;
            double refelencePointDistance = 0;
            // Three layouts: a start point from the analysis block, a reference event taken from
            // key event 0, or neither; only the start-point branch leaves refPointIndex at 0.
            if("StartPoint\0" == firstPointState)
            {
                isStartPoint = true;
                startPointIndex = m_sorVer2.YSAnalysisParamsBlock.startingPointIndex;
                waveform.eventList.isStartPoint = isStartPoint;
                waveform.eventList.startPointIndex = startPointIndex;
            }
            else if ("RefEvent\0" == firstPointState)
            {
                isStartPoint = false;

                // userOffset is scaled by 10 like the other times and turned into a sample index,
                // -1 when outside the trace.
                int locationTime = m_sorVer2.genParamsBlock.userOffset * 10;
                refPointIndex = COTDRConvert.ConvertTimeToWaveDataIndex(acquisitionOffset_10ps, samplingInterval_10ps, locationTime);
                refelencePointDistance = COTDRConvert.ConvertEventDataIndexToDistanceValue(refPointIndex, acquisitionOffset_10ps, samplingInterval_10ps, groupIndex, "km");

                // Built from key event 0, so this branch needs at least one key event.
                CEvent tmpEvent = new CEvent();

                // 0番目のイベントがrefEventに該当する。
                int eventPropTime = m_sorVer2.keyEventBlock[0].eventPropagationTime * 10;
                int eventPropTimeIndex = COTDRConvert.ConvertTimeToWaveDataIndex(acquisitionOffset_10ps, samplingInterval_10ps, eventPropTime);
                // Adds refPointIndex so the marker is an index into the whole trace.
                tmpEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2] = eventPropTimeIndex + refPointIndex;

                // Fills marker slots 0 to 4 (M1 through M2_Y2); slot 5, M2, was set above.
                for(int j = 0; j < 5; j++) {
                    int tmpTime = m_sorVer2.keyEventBlock[0].markerLocations[j] * 10;
                    int tmpDataIndex = COTDRConvert.ConvertTimeToWaveDataIndex(acquisitionOffset_10ps, samplingInterval_10ps, tmpTime);
                    tmpEvent.eventMarkers[j] = tmpDataIndex + refPointIndex;
                }

                tmpEvent.distance = COTDRConvert.ConvertEventDataIndexToDistanceValue(tmpEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2], acquisitionOffset_10ps, samplingInterval_10ps, groupIndex, "km");
                tmpEvent.eventNo = "R";
                // Losses are stored in thousandths of a dB; reflectance is divided by -1000,
                // flipping its sign.
                tmpEvent.spliceLoss = m_sorVer2.keyEventBlock[0].eventLoss / 1000.0;
                tmpEvent.returnLoss = m_sorVer2.keyEventBlock[0].eventReflectance / -1000.0;
                tmpEvent.cumulateLoss = m_sorVer2.YSEventParamsBlock.totalLosses[0] / 1000.0;
                tmpEvent.unitLoss = m_sorVer2.keyEventBlock[0].attenuationCoefficientLeadInFiber / 1000.0;

                string eventType;
                // With stored codes the name is looked up directly; otherwise the event is
                // classified from the raw trace, and a threshold of -1 switches the splitter test
                // off because JudgeEventType requires a positive threshold.
                if(m_sorVer2.YSEventParamsBlock.isEventCodeInfoOn)
                {
                    eventType = COTDRConvert.ConvertEventCodeValueToEventCode(m_sorVer2.YSEventParamsBlock.eventCodes[0]);
                }
                else
                {
                    double splitterThreshold = -1;
                    if(m_sorVer2.YSAnalysisParamsBlock.isSplitterSearchOn)
                    {
                        splitterThreshold = m_sorVer2.YSAnalysisParamsBlock.splitterThreshold / 1000.0;
                    }
                    eventType = JudgeEventType(dataForScaleFactor, tmpEvent, splitterThreshold);
                }
                tmpEvent.eventType = eventType;

                tmpEvent.sectionIOR = m_sorVer2.YSEventParamsBlock.indexOfRefractions[0] / (double)COTDRConvert.GROUPINDEX_VALUE;

                // The same object becomes refEvent and the first list entry, so later rescaling of
                // the list also changes refEvent.
                waveform.eventList.refEvent = tmpEvent;
                waveform.eventList.events.Add(tmpEvent);
                waveform.eventList.refPointIndex = refPointIndex;
                waveform.refelencePointDistance = refelencePointDistance;
            }
            else
            {
                // No start point and no reference event: only the reference index and distance are
                // recorded.
                isStartPoint = false;

                int locationTime = m_sorVer2.genParamsBlock.userOffset * 10;
                refPointIndex = COTDRConvert.ConvertTimeToWaveDataIndex(acquisitionOffset_10ps, samplingInterval_10ps, locationTime);
                refelencePointDistance = COTDRConvert.ConvertEventDataIndexToDistanceValue(refPointIndex, acquisitionOffset_10ps, samplingInterval_10ps, groupIndex, "km");

                waveform.eventList.isStartPoint = isStartPoint;
                waveform.eventList.startPointIndex = 0;
                waveform.eventList.refPointIndex = refPointIndex;
                waveform.refelencePointDistance = refelencePointDistance;
            }

            // Eventデータの作成
            int numOfEvent = m_sorVer2.keyEventBlockHeader.numberOfKeyEvents;
            // Events are numbered from 1 and the last one is labelled E: with a reference event
            // and four key events the labels are R, 1, 2, E; without one they are 1, 2, 3, E.
            int eventNo = 1;
            int eventArrayIndex = 0;
            if("RefEvent\0" == firstPointState)
            {
                // refEventについては設定済みなので、次のイベントから設定する
                eventArrayIndex = 1;
            }

            // Assumes keyEventBlock, totalLosses, indexOfRefractions and, when codes are on,
            // eventCodes each hold at least numOfEvent entries.
            for (; eventArrayIndex < numOfEvent; eventArrayIndex++)
            {
                CEvent tmpEvent = new CEvent();

                int eventPropTime = m_sorVer2.keyEventBlock[eventArrayIndex].eventPropagationTime * 10;
                int eventPropTimeIndex = COTDRConvert.ConvertTimeToWaveDataIndex(acquisitionOffset_10ps, samplingInterval_10ps, eventPropTime);
                // Unlike the reference event, M2 here stays the unshifted index, while slots 0 to
                // 4 below add refPointIndex.
                tmpEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2] = eventPropTimeIndex;

                for(int i = 0; i < 5; i++){
                    int tmpTime = m_sorVer2.keyEventBlock[eventArrayIndex].markerLocations[i] * 10;
                    int tmpDataIndex = COTDRConvert.ConvertTimeToWaveDataIndex(acquisitionOffset_10ps, samplingInterval_10ps, tmpTime);
                    tmpEvent.eventMarkers[i] = tmpDataIndex + refPointIndex;
                }

                // Distance is computed from the unshifted propagation index and measured from time
                // zero.
                tmpEvent.distance = COTDRConvert.ConvertEventDataIndexToDistanceValue(eventPropTimeIndex, acquisitionOffset_10ps, samplingInterval_10ps, groupIndex, "km");

                // The last key event also sets totalDistance; with a reference event and only one
                // key event this loop does not run and totalDistance is left unset.
                if(eventArrayIndex == numOfEvent - 1)
                {
                    tmpEvent.eventNo = "E";
                    waveform.totalDistance = tmpEvent.distance.ToString("F3") + "km";
                }
                else
                {
                    tmpEvent.eventNo = eventNo.ToString();
                    ++eventNo;
                }

                tmpEvent.spliceLoss = m_sorVer2.keyEventBlock[eventArrayIndex].eventLoss / 1000.0;
                tmpEvent.returnLoss = m_sorVer2.keyEventBlock[eventArrayIndex].eventReflectance / - 1000.0;
                tmpEvent.cumulateLoss = m_sorVer2.YSEventParamsBlock.totalLosses[eventArrayIndex] / 1000.0;
                tmpEvent.unitLoss = m_sorVer2.keyEventBlock[eventArrayIndex].attenuationCoefficientLeadInFiber / 1000.0;

                string eventType;
                if(m_sorVer2.YSEventParamsBlock.isEventCodeInfoOn)
                {
                    // Throws if a stored code is outside 0 to 6.
                    eventType = COTDRConvert.ConvertEventCodeValueToEventCode(m_sorVer2.YSEventParamsBlock.eventCodes[eventArrayIndex]);
                }
                else
                {
                    double splitterThreshold = -1;
                    if(m_sorVer2.YSAnalysisParamsBlock.isSplitterSearchOn)
                    {
                        splitterThreshold = m_sorVer2.YSAnalysisParamsBlock.splitterThreshold / 1000.0;
                    }
                    eventType = JudgeEventType(dataForScaleFactor, tmpEvent, splitterThreshold);
                }
                tmpEvent.eventType = eventType;

                tmpEvent.sectionIOR = m_sorVer2.YSEventParamsBlock.indexOfRefractions[eventArrayIndex] / (double)COTDRConvert.GROUPINDEX_VALUE;

                waveform.eventList.events.Add(tmpEvent);
            }

            // 波形データ
            List<OxyPlot.DataPoint> decimatedWaveData;
            // Above 4000 samples the trace is reduced to 2000 points and event indices are
            // rescaled to match; otherwise every sample is plotted and indices stay in raw-trace
            // positions.
            if (dataCount > 4000)
            {
                decimatedWaveData = GetDecimatedWaveData(dataForScaleFactor, waveform.eventList, distanceRangeMax, 2000, scaleFactor);

            }
            else
            {
                decimatedWaveData = new List<OxyPlot.DataPoint>();
                for (int i = 0; i < dataCount; ++i)
                {
                    // Even spacing: 3000 samples over 30 km place sample i at i × 0.01 km.
                    double xValue = distanceRangeMax / dataCount;
                    // Inverts the raw value so smaller samples plot higher: raw 35535 with scale
                    // factor 1000 gives 30.
                    double yValue = (COTDRConvert.USHRT_MAX - dataForScaleFactor[i]) / scaleFactor;

                    decimatedWaveData.Add(new OxyPlot.DataPoint((xValue * i), yValue));
                }
            }

            // Max throws on an empty trace.
            double waveDataMax = decimatedWaveData.Max(data => data.Y);

            waveform.unitOfDistance = unitOfDistance;
            waveform.waveData = decimatedWaveData;

            // Axis minima are fixed at 0; only the maxima come from the data.
            waveform.waveDataMax = waveDataMax;
            waveform.waveDataMin = 0;
            waveform.distanceRangeMax = distanceRangeMax;
            waveform.distanceRangeMin = 0;

            // 1to2 Loss
            double totalReturnLoss = m_sorVer2.keyEventBlockFooter.opticalReturnLoss / 1000.0;
            // Thousandths of a dB, compared against the highest measured level below.
            double RLThreshold = m_sorVer2.YSAnalysisParamsBlock.waveformSaturationLevel / 1000.0;
            bool isOverRLThreshold = false;
            double dbOfActualWaveformMin = 0;

            // With a start point the plotted maximum is used; otherwise the raw trace is scanned
            // from the reference index onward for its smallest sample, which gives the highest dB
            // value.
            if(isStartPoint)
            {
                dbOfActualWaveformMin = waveDataMax;
            }
            else
            {
                // Starts at the largest raw value; if the scan range is empty this stays 65535 and
                // gives 0 dB.
                int minDataSf300 = COTDRConvert.USHRT_MAX;
                for(int i = refPointIndex; i < dataCount; i++)
                {
                    if(dataForScaleFactor[i] < minDataSf300)
                    {
                        minDataSf300 = dataForScaleFactor[i];
                    }
                }
                dbOfActualWaveformMin = (COTDRConvert.USHRT_MAX - minDataSf300) / scaleFactor;
            }

            // At or above the threshold, the total return loss text is prefixed with <.
            if(RLThreshold <= dbOfActualWaveformMin)
            {
                isOverRLThreshold = true;
            }

            double totalLoss = 0;
            // The last event's cumulative loss is the total; with no events the text is 0.000dB.
            if(numOfEvent > 0)
            {
                totalLoss = m_sorVer2.YSEventParamsBlock.totalLosses[numOfEvent - 1] / 1000.0;
            }

            string totalRLStr = "";
            if(isOverRLThreshold)
            {
                totalRLStr = "<" + totalReturnLoss.ToString("F3") + "dB";
            }
            else
            {
                totalRLStr = totalReturnLoss.ToString("F3") + "dB";
            }
            waveform.totalRL = totalRLStr;
            waveform.totalLoss = totalLoss.ToString("F3") + "dB";
        }

        /// <summary>
        /// Same bucketing and neighbour test as GetDecimatedWaveData, but returns raw sample values
        /// with no dB conversion, x values or event rescaling.
        /// </summary>
        public List<int> GetDecimatedDataPoints(List<int> dataForScaleFactor, int decimateDataPoints)
        {
            List<int> decimatedDataPoints = new List<int>();

            CRaster[] rasters = new CRaster[decimateDataPoints];

            // Raster の数＝間引いた個数になる
            // Raster１個に格納する個数をこの時点で算出しておく
            // Raster に dataForScaleFactor の要素値を格納していく処理を行う

            double rasterSize = dataForScaleFactor.Count / (double)decimateDataPoints;
            int sumRasterSize = 0;
            int pointOfDataSf300 = 0;
            for (int i = 0; i < decimateDataPoints; i++)
            {
                // Bucket i ends at floor(rasterSize × (i + 1)), so sizes differ by at most one and
                // the buckets take samples in order: 4500 samples into 2000 buckets gives sizes 2,
                // 2, 2, 3, repeating. With fewer samples than buckets some buckets are empty and
                // report 0.
                int curRasterSize = (int)(rasterSize * (i + 1) - sumRasterSize);
                sumRasterSize = sumRasterSize + curRasterSize;

                rasters[i] = new CRaster(curRasterSize);
                for(int roopRasterSize = 0; roopRasterSize < curRasterSize; roopRasterSize++)
                {
                    // pointOfDataSf300 walks through the samples once, in order, across all
                    // buckets.
                    rasters[i].AddData(dataForScaleFactor[pointOfDataSf300++]);
                }
            }

            // きれいな波形を作成するために、間引かれた前後のRasterの大小関係によって、
            // 値を置き換えるか決定する
            for (int i = 0; i < decimateDataPoints; i++)
            {
                // Each bucket is represented by its first sample unless the neighbour test below
                // picks its max or min.
                int tmpPointOfDataSf300 = rasters[i].waveDataFirst;

                // The first and last buckets have only one neighbour and always keep their first
                // sample. For the others, a max above both neighbours' maxima wins (neighbours 100
                // and 120, own 150 gives 150); failing that, a min above both neighbours' minima
                // is used.
                if(0 != i && decimateDataPoints - 1 != i)
                {
                    CRaster preRaster = rasters[i - 1];
                    CRaster curRaster = rasters[i];
                    CRaster nxtRaster = rasters[i + 1];

                    if(preRaster.waveDataMax < curRaster.waveDataMax 
                        && nxtRaster.waveDataMax < curRaster.waveDataMax)
                    {
                        tmpPointOfDataSf300 = curRaster.waveDataMax;
                    }
                    else if(preRaster.waveDataMin < curRaster.waveDataMin
                        && nxtRaster.waveDataMin < curRaster.waveDataMin)
                    {
                        tmpPointOfDataSf300 = curRaster.waveDataMin;
                    }
                }
                decimatedDataPoints.Add(tmpPointOfDataSf300);
            }
            return decimatedDataPoints;
        }

        public List<OxyPlot.DataPoint> GetDecimatedWaveData(List<int> dataForScaleFactor, CEventList eventList, double distanceRangeMax, int decimateDataPoints, double scaleFactor)
        {
            List<OxyPlot.DataPoint> decimatedWaveData = new List<OxyPlot.DataPoint>();

            CRaster[] rasters = new CRaster[decimateDataPoints];

            // Raster の数＝間引いた個数になる
            // Raster１個に格納する個数をこの時点で算出しておく
            // Raster に dataForScaleFactor の要素値を格納していく処理を行う

            double rasterSize = dataForScaleFactor.Count / (double)decimateDataPoints;
            int sumRasterSize = 0;
            int pointOfDataSf300 = 0;
            for (int i = 0; i < decimateDataPoints; i++)
            {
                int curRasterSize = (int)(rasterSize * (i + 1) - sumRasterSize);
                sumRasterSize = sumRasterSize + curRasterSize;

                rasters[i] = new CRaster(curRasterSize);
                for (int roopRasterSize = 0; roopRasterSize < curRasterSize; roopRasterSize++)
                {
                    rasters[i].AddData(dataForScaleFactor[pointOfDataSf300++]);
                }
            }

            // Spacing of the output x values: 40 km over 2000 points gives 0.02 km.
            double waveInterval = distanceRangeMax / decimateDataPoints;

            // きれいな波形を作成するために、間引かれた前後のRasterの大小関係によって、
            // 値を置き換えるか決定する
            for (int i = 0; i < decimateDataPoints; i++)
            {
                int tmpPointOfDataSf300 = rasters[i].waveDataFirst;

                if(0 != i && decimateDataPoints - 1 != i)
                {
                    CRaster preRaster = rasters[i - 1];
                    CRaster curRaster = rasters[i];
                    CRaster nxtRaster = rasters[i + 1];

                    if(preRaster.waveDataMax < curRaster.waveDataMax && nxtRaster.waveDataMax < curRaster.waveDataMax)
                    {
                        tmpPointOfDataSf300 = curRaster.waveDataMax;
                    }
                    else if(preRaster.waveDataMin < curRaster.waveDataMin && nxtRaster.waveDataMin < curRaster.waveDataMin)
                    {
                        tmpPointOfDataSf300 = curRaster.waveDataMin;
                    }
                }

                double xValue = waveInterval * i;
                // Same inversion as the undecimated branch, applied to the chosen representative.
                double yValue = (COTDRConvert.USHRT_MAX - tmpPointOfDataSf300) / scaleFactor;

                decimatedWaveData.Add(new OxyPlot.DataPoint(xValue, yValue));
            }

            if (eventList.isStartPoint)
            {
                // Indices are divided by samples per bucket and truncated: 900 with 2.25 samples
                // per bucket becomes 400.
                eventList.startPointIndex = (int)(eventList.startPointIndex / rasterSize);
            }
            else
            {
                // Runs whenever there is no start point; without a reference event the default
                // empty refEvent is rescaled.
                eventList.refPointIndex = (int)(eventList.refPointIndex / rasterSize);
                // Must run before the loop below: refEvent is also in events, and reading its M2
                // after the loop would divide it twice.
                eventList.refEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2_Y2] = (int)(eventList.refEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2] / rasterSize);
            }

            // Only the M2 slot is rescaled; the other marker slots keep raw-trace indices.
            foreach (CEvent tmpEvent in eventList.events) {
                tmpEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2] = (int)(tmpEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2] / rasterSize);
            }

            return decimatedWaveData;
        }

        /// <summary>
        /// Called from createWaveForm before any decimation, so all marker indices refer to the raw
        /// trace.
        /// </summary>
        private string JudgeEventType(List<int> wavedata, CEvent targetEvent, double splitterThreshold)
        {
            int cursorStagePos = targetEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2_Y2];
            // Raw sample at the M2_Y2 marker, scaled by 1/1000.
            double lossBtwCursorAndM1 = wavedata[cursorStagePos] / 1000.0;

            double dbDelta = 0;
            double m1Stage = targetEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M1];
            double m2Stage = targetEvent.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2];
            // When M1 and M2 coincide the single sample at M2 is used; otherwise the ten samples
            // just before M2 are averaged, so M2 must be at least 10.
            if(m1Stage == m2Stage)
            {
                dbDelta = wavedata[(int)m2Stage] / 1000.0;
            }
            else
            {
                for(int i = (int)m2Stage - 10; i < (int)m2Stage; i++)
                {
                    dbDelta += (wavedata[i] / 1000.0);
                }
                dbDelta = dbDelta / 10.0;
            }

            // dB差分
            double dbDiff = dbDelta - lossBtwCursorAndM1;

            // Checks run in order: splitter first, then reflectance when the average exceeds the
            // cursor sample by more than 0.1 and return loss is positive, then the sign of splice
            // loss, with zero counted as minus. Example: average 20.5 and cursor 20.3 differ by
            // 0.2, so a positive return loss yields REFLECTANCE.
            string evType = COTDRConvert.ConvertEventCodeValueToEventCode((int)COTDRConvert.EVENT_CODE.UNKNOWN);
            if(0.0 < splitterThreshold && splitterThreshold < targetEvent.spliceLoss)
            {
                evType = COTDRConvert.ConvertEventCodeValueToEventCode((int)COTDRConvert.EVENT_CODE.SPLITTER);
            }
            else if(0.1 < dbDiff && 0.0 < targetEvent.returnLoss)
            {
                evType = COTDRConvert.ConvertEventCodeValueToEventCode((int)COTDRConvert.EVENT_CODE.REFLECTANCE);
            }
            else if(0.0 < targetEvent.spliceLoss)
            {
                evType = COTDRConvert.ConvertEventCodeValueToEventCode((int)COTDRConvert.EVENT_CODE.SPLICE_LOSS_PLUS);
            }
            else
            {
                evType = COTDRConvert.ConvertEventCodeValueToEventCode((int)COTDRConvert.EVENT_CODE.SPLICE_LOSS_MINUS);
            }

            return evType;
        }
    }
}
