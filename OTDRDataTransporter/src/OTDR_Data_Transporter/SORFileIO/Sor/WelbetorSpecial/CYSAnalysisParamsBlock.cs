namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのAnalysis Parameterブロック内データ
    /// </summary>
    public class CYSAnalysisParamsBlock
    {
        /// <summary>
        /// ブロック内ID（"ANLParams"）
        /// </summary>
        public string blockId { get; set; }



        /// <summary>
        /// ファイバ中の後方散乱係数
        /// （単位：1/k/m × 100, スケール調整ファクター≥6）
        /// </summary>
        public int backscatterCoefficient { get; set; }



        /// <summary>
        /// 波形データのサチレーションレベル
        /// （単位：[dBx1000]）
        /// </summary>
        public uint waveformSaturationLevel { get; set; }



        /// <summary>
        /// 雑音ピーク地点のデシベル値
        /// （単位：[dBx1000]）
        /// </summary>
        public uint noisePeekDecibel { get; set; }



        /// <summary>
        /// 反射のスレッシュホールド
        /// （単位：[dBx1000]）
        /// </summary>
        public uint reflectanceThreshold { get; set; }



        /// <summary>
        /// 全ディテクト状態
        /// (all on=0, all off=1, パラメータにより on/off = 2)
        /// </summary>
        public int faultEventDetectionState { get; set; }



        /// <summary>
        /// 継ぎ手を障害のイベントとするしきい値
        /// </summary>
        public uint faultEventSpliceLossThreshold { get; set; }



        /// <summary>
        /// 反射障害イベントとするしきい値
        /// </summary>
        public uint faultEventReturnLossThreshold { get; set; }



        /// <summary>
        /// スプリッター障害としてのイベントとするしきい値
        /// </summary>
        public uint faultEventSplitterLossThreshold { get; set; }



        /// <summary>
        /// ユニット障害イベントとするしきい値
        /// </summary>
        public uint faultEventUnitLossThreshold { get; set; }



        /// <summary>
        /// 合計損失が障害イベントとするしきい値
        /// </summary>
        public uint faultEventTotalLossThreshold { get; set; }



        /// <summary>
        /// コネクタでの障害イベントとするしきい値
        /// </summary>
        public uint faultEventConnectorLossThreshold { get; set; }



        /// <summary>
        /// ファーストポイント状態 
        /// (End=1, Normal=0)
        /// </summary>
        public string firstPointState { get; set; }



        /// <summary>
        /// ファーストポイント位置
        /// </summary>
        public int startingPointIndex { get; set; }

        

        /// <summary>
        /// 有効:true 無効:false
        /// </summary>
        public bool isCursorOn { get; set; }



        /// <summary>
        /// カーソルポイント位置
        /// </summary>
        public int cursorIndex { get; set; }



        /// <summary>
        /// ロス計測の方法 
        /// (MEAN=0, LSA=1)
        /// </summary>
        public string freeMarkerLossMeasurementTechnique { get; set; }



        /// <summary>
        /// 有効:true 無効:false
        /// </summary>
        public bool isFreeMarkerOn { get; set; }



        /// <summary>
        /// 指定したマーカーのポイント位置
        /// </summary>
        public int[] freeMarkerIndexes { get; set; }



        /// <summary>
        /// ロス計測の方法
        /// (MEAN=0, LSA=1) 
        /// </summary>
        public string eventListLossMeasurementTechnique { get; set; }



        /// <summary>
        /// スプリッター情報の有効:true 無効:false
        /// </summary>
        public bool isSplitterInfoOn { get; set; }



        /// <summary>
        /// しきい値
        /// (単位：dB×1000)
        /// （固定値 1[dB×1000]）
        /// </summary>
        public uint splitterThreshold { get; set; }




        /// <summary>
        /// スプリッター検索 有効:true 無効:false
        /// </summary>
        public bool isSplitterSearchOn { get; set; }



        /// <summary>
        /// Threshold and level fields are uint, so negative dB×1000 values from the file cannot be
        /// held in them as negatives.
        /// </summary>
        public CYSAnalysisParamsBlock()
        {
            blockId = "";
            backscatterCoefficient = 0;
            waveformSaturationLevel = 0;
            noisePeekDecibel = 0;
            reflectanceThreshold = 0;
            faultEventDetectionState = 0;
            faultEventSpliceLossThreshold = 0;
            faultEventReturnLossThreshold = 0;
            faultEventSplitterLossThreshold = 0;
            faultEventUnitLossThreshold = 0;
            faultEventTotalLossThreshold = 0;
            faultEventConnectorLossThreshold = 0;
            firstPointState = "";
            startingPointIndex = 0;
            isCursorOn = false;
            cursorIndex = 0;
            freeMarkerLossMeasurementTechnique = "";
            isFreeMarkerOn = false;
            // Always exactly six slots, unlike the list fields in this class. Storing more markers
            // needs a new array.
            freeMarkerIndexes = new int[6];
            eventListLossMeasurementTechnique = "";
            isSplitterInfoOn = false;
            splitterThreshold = 0;
            isSplitterSearchOn = false;
        }
    }
}
