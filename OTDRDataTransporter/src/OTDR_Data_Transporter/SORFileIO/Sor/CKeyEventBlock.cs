using System.Collections.Generic;

namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルのKey Event Blockブロック内データ
    /// </summary>
    public class CKeyEventBlock
    {
        /// <summary>
        /// KeyEventの番号、0はfiber始点、99999はfiber最終端を表し、1～9999までの整数も扱われている
        /// </summary>
        public short eventNumber { get; set; }



        /// <summary>
        /// 開始点から、KeyEvent点までの時間
        /// </summary>
        public int eventPropagationTime { get; set; }



        /// <summary>
        /// KeyEvent後にあたる光ケーブルを伝搬していく光の減衰率 （単位：dB/km×1000）
        /// </summary>
        public short attenuationCoefficientLeadInFiber { get; set; }



        /// <summary>
        /// KeyEventの部分で失われた光量 （単位：dB×1000）
        /// </summary>
        public short eventLoss { get; set; }



        /// <summary>
        /// KeyEvent部分での反射率の比　（単位：dB×1000） 
        /// </summary>
        public int eventReflectance { get; set; }



        /// <summary>
        /// KeyEventタイプ 
        /// 1孔目にU/N/E、2孔目に任意の数値(0～9の整数)、3孔目に1or2or空白
        /// U/N/ = ユーザー設定のKeyEvent,unreliableなKeyEvent
        /// E = End Of Fiber, 
        /// 1 = ノーマルなイベント、
        /// 2 = reflective イベント
        /// </summary>
        public string eventCode { get; set; }

       

       /// <summary>
       /// ロス計測のテクニックを選ぶ
       /// 0 = 2-Pointテクニック, 1 = LSAテクニック
       /// </summary>
        public string lossMeasurementTechnique { get; set; }



        /// <summary>
        /// KeyEvent部の最初と最後の点から1つ前と1つ後ろの点、同じく最初と最後の点から1つ前と1つ後ろの点をマーカー位置といい、
        /// ロス計測のテクニック(LSA or 2 -Point テクニック) の選択によってマーカー位置の取り方が変わる
        /// ここではマーカー位置を格納する
        /// </summary>
        public List<int> markerLocations { get; set; }



        /// <summary>
        /// KeyEvnetに関するコメント
        /// </summary>
        public string comment { get; set; }

       

        /// <summary>
        /// Every field starts as 0 or an empty value, and markerLocations as an empty list.
        /// </summary>
        public CKeyEventBlock()
        {
            eventNumber = 0;
            eventPropagationTime = 0;
            attenuationCoefficientLeadInFiber = 0;
            eventLoss = 0;
            eventReflectance = 0;
            eventCode = "";
            lossMeasurementTechnique = "";
            markerLocations = new List<int>();
            comment = "";
        }
    }
}
