using System.Collections.Generic;
using System.Linq;

namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルのFixed Parametersブロック内データ
    /// </summary>
    public class CFixedParamsBlock
    {
        /// <summary>
        /// Fixed Parametersブロック識別名
        /// </summary>
        public string fixedParametersBlockId { get; set; }



        /// <summary>
        /// Trace取得時刻(time from t=0 of GMT)
        /// </summary>
        public uint dateTimeStamp { get; set; }



        /// <summary>
        /// 長さの基本単位 (meters / kilometers feet / kFeet)
        /// </summary>
        public string unitsOfDistance { get; set; }



        /// <summary>
        /// 計測器が作るパルスの実際の波長
        /// </summary>
        public short actualWavelength { get; set; }

        

        /// <summary>
        /// 計測器が使用する測定開始位置 (in pico seconds)
        /// </summary>
        public int acquisitionOffset { get; set; }

        

        /// <summary>
        /// 計測器が使用する測定開始位置、長さで表現 (in distanceUnits)
        /// </summary>
        public int acquisitionOffsetDistance { get; set; }

        

        /// <summary>
        /// テストで使用されたパルス幅の数
        /// </summary>
        public short totalNumberOfPulseWidthsUsed { get; set; }

       

        /// <summary>
        /// ナノ秒当たりのパルス幅
        /// </summary>
        public short pulseWidth { get; set; }

       

        /// <summary>
        /// データ点間のスペース
        /// </summary>
        public int dataSpacing { get; set; }

       

        /// <summary>
        /// 各パルス幅で作られたデータ点の数
        /// </summary>
        public int numberOfDataPointsForEachPulseWidth { get; set; }



        /// <summary>
        /// データポイントと後方散乱係数の関係をあらわし、
        /// 0～5の整数値で(5がブリルアン散乱７に対して1の割合でデータポイントとして格納される状態)示す
        /// 格納される後方散乱係数’groupIndex'に相当する型番例
        /// MT9490-MTxxxx= 0(No Backscatter), 1(1:1), 2(3:1), 3(7:1), 4(15:1), 5(31:1)
        /// OTU7000 / OTU8000 = 0(No Backscatter), 1(1:1), 2(1:3), 3(1:7), 4(1:15), 5(1:31)
        /// </summary>
        public int groupIndex { get; set; }



        /// <summary>
        /// 後方散乱係数（型番不問）
        /// </summary>
        public short backScatterCoefficient { get; set; } 

        /// <summary>
        /// 平均化回数
        /// </summary>
        public int numberOfAverages { get; set; }



        /// <summary>
        /// 波形を収得秒数
        /// </summary>
        public int averagingTime { get; set; }

       

        /// <summary>
        /// 　波形を現すのに、レンジダイヤルで指定した測定幅(単位:pico seconds)
        /// </summary>
        public int acquisitionRange { get; set; }

       

        /// <summary>
        /// 波形を表す際に、レンジダイヤルで指定した測定幅(単位:distanceUnits)
        /// </summary>
        public int acquisitionRangeDistance { get; set; }


        /// <summary>
        /// OTDR本体で指定したオフセット
        /// </summary>
        public int frontPanelOffset { get; set; }

        /// <summary>
        /// ノイズフロア(水平ノイズレベル)
        /// </summary>
        public int noiseFloorLevel { get; set; }

        /// <summary>
        /// ノイズフロアのスケールファクター
        /// </summary>
        public short noiseFloorScaleFactor { get; set; }

        /// <summary>
        /// 測定データの開始位置から計測開始に時間がかかることによる開始位置のオフセット
        /// </summary>
        public int powerOffsetFirstPoint { get; set; }

                

        /// <summary>
        /// Loss threshold(dB×1000)を表す
        /// </summary>
        public int lossThreshold { get; set; }



        /// <summary>
        /// Reflectance threshold(dB×1000)を表す
        /// </summary>
        public int reflectanceThreshold { get; set; }



        /// <summary>
        /// End-of-Fiber threshold(dB×1000)を表す
        /// </summary>
        public int endOfFiberThreshold { get; set; }



        /// <summary>
        /// トレースのタイプ ‘T’
        /// </summary>
        public string traceType { get; set; }



        public List<int> windowCoordinates { get; set; }



        /// <summary>
        /// Every field starts at 0 or empty, so an unread block looks the same as one that holds
        /// zero values.
        /// </summary>
        public CFixedParamsBlock()
        {
            fixedParametersBlockId = "";
            dateTimeStamp = 0;
            unitsOfDistance = "";
            actualWavelength = 0;
            acquisitionOffset = 0;
            acquisitionOffsetDistance = 0;
            totalNumberOfPulseWidthsUsed = 0;
            pulseWidth = 0;
            dataSpacing = 0;
            numberOfDataPointsForEachPulseWidth = 0;
            groupIndex = 0;
            backScatterCoefficient = 0;
            numberOfAverages = 0;
            averagingTime = 0;
            acquisitionRange = 0;
            acquisitionRangeDistance = 0;
            frontPanelOffset = 0;
            noiseFloorLevel = 0;
            noiseFloorScaleFactor = 0;
            powerOffsetFirstPoint = 0;
            lossThreshold = 0;
            reflectanceThreshold = 0;
            endOfFiberThreshold = 0;
            traceType = "";
            // Starts as an empty list. Its length comes from whatever fills it.
            windowCoordinates = new List<int>();
        }
    }
}
