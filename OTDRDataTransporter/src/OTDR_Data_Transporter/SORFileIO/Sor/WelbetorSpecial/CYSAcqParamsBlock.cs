using System.Collections.Generic;

namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのAcquisition Parameterブロック内データ
    /// </summary>
    public class CYSAcqParamsBlock
    {
        /// <summary>
        /// ブロック内ID（"ACQParams"）
        /// </summary>
        public string blockId { get; set; }



        /// <summary>
        /// OTDRの収集方法
        /// (NORMAL or FAST or REAL)
        /// </summary>
        public string acquisitionMode { get; set; }



        /// <summary>
        /// OTDRの平均値をとるための方法
        /// (AVERAGE or MOVING or FAST)
        /// </summary>
        public string averageMethod { get; set; }


        /// <summary>
        /// 有効:true 無効:false
        /// </summary>
        public bool isAutoRangeOn { get; set; }



        /// <summary>
        /// 有効:true 無効:false
        /// </summary>
        public bool isAutoPulseWidthOn { get; set; }



        /// <summary>
        /// サンプリングする間隔を自動にする on:auto off:manual
        /// </summary>
        public string samplingIntervalMode { get; set; }



        /// <summary>
        /// 自動減衰モード True
        /// </summary>
        public bool isAutoAttenuationOn { get; set; }



        /// <summary>
        /// 減衰
        /// </summary>
        public int attenuation { get; set; }



        /// <summary>
        /// プラグチェック True
        /// </summary>
        public bool isPlugCheckOn { get; set; }



        /// <summary>
        /// オートサーチ（ピークサーチ）モード True
        /// </summary>
        public bool isAutoSearchOn { get; set; }



        /// <summary>
        /// タイプ：４種類        
        /// Number of Averaging
        /// Accumulation of Distance
        /// Accumulation Time
        /// Reserve
        /// </summary>
        public string typeOfAverages { get; set; }



        /// <summary>
        /// データ収集開始インデックス
        /// </summary>
        public string indexOfAverages { get; set; }



        /// <summary>
        /// 平均化のための時間
        /// </summary>
        public string averagingTime { get; set; }



        /// <summary>
        /// アラームの有効:true 無効:false
        /// </summary>
        public bool isFiberInUseAlarmOn { get; set; }



        /// <summary>
        /// 温度情報の有効:true 無効:false
        /// </summary>
        public bool isTemperatureInfoOn { get; set; }



        /// <summary>
        /// 測定機本体の温度
        /// </summary>
        public short measureBoardTemperature { get; set; }



        /// <summary>
        /// ソフトウェアモジュールの温度
        /// </summary>
        public short platformBoardTemperature { get; set; }



        /// <summary>
        /// 雑音幅情報の有効:true 無効:false
        /// </summary>
        public bool isNoiseWidthInfoOn { get; set; }



        /// <summary>
        /// 雑音幅
        /// </summary>
        public int noiseWidth { get; set; }
        


        /// <summary>
        /// PONモードの有効:true 無効:false
        /// </summary>
        public bool isPonModeInfoOn { get; set; }



        /// <summary>
        /// 0 = PON mode 1 = PON mode with low event interval 2 = Non PON mode
        /// </summary>
        public int ponMode { get; set; }



        /// <summary>
        /// 光パワーレベルモードの有効:true 無効:false
        /// </summary>
        public bool isLightPowerLevelModeInfoOn { get; set; }



        /// <summary>
        /// 光パワーレベル? {rough=0, standard=1, fine=2} 
        /// </summary>
        public int lightPowerLevel { get; set; }



        /// <summary>
        /// ノイズ部の始点情報の有効:true 無効:false
        /// </summary>
        public bool isNoiseStartPointInfoOn { get; set; }



        /// <summary>
        /// ノイズ部の始点（単位：k/m ×m ) 
        /// </summary>
        public int noiseStartPoint { get; set; }



        /// <summary>
        /// ディビジョン情報の有効:true 無効:false
        /// </summary>
        public bool isDivisionInfoOn { get; set; }



        /// <summary>
        /// ディビジョン数
        /// </summary>
        public int numberOfDivition { get; set; }



        /// <summary>
        /// 各ディビジョンのデシベル値（［dB×1000]）
        /// </summary>
        public List<int> divisionDecibels { get; set; }



        /// <summary>
        /// All flags start false and all values 0 or "". Each "Info" flag tells whether the value
        /// paired with it was set.
        /// </summary>
        public CYSAcqParamsBlock()
        {
            blockId = "";
            acquisitionMode = "";
            averageMethod = "";
            isAutoRangeOn = false;
            isAutoPulseWidthOn = false;
            samplingIntervalMode = "";
            isAutoAttenuationOn = false;
            attenuation = 0;
            isPlugCheckOn = false;
            isAutoSearchOn = false;
            typeOfAverages = "";
            indexOfAverages = "";
            averagingTime = "";
            isFiberInUseAlarmOn = false;
            isTemperatureInfoOn = false;
            measureBoardTemperature = 0;
            platformBoardTemperature = 0;
            isNoiseWidthInfoOn = false;
            noiseWidth = 0;
            isPonModeInfoOn = false;
            ponMode = 0;
            isLightPowerLevelModeInfoOn = false;
            lightPowerLevel = 0;
            isNoiseStartPointInfoOn = false;
            noiseStartPoint = 0;
            isDivisionInfoOn = false;
            numberOfDivition = 0;
            // Starts as an empty list, not sized by numberOfDivition. The two can disagree unless
            // whatever fills them keeps them matched.
            divisionDecibels = new List<int>();
        }
    }
}
