using System.Collections.Generic;

namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルのData Pointsブロック内データ
    /// </summary>
    public class CDataPointsBlock
    {
        /// <summary>
        /// Data Pointsブロック識別名
        /// </summary>
        public string dataPointBlodkId { get; set; }



        /// <summary>
        /// サンプリング する点の数
        /// </summary>
        public int numOfDataPoints { get; set; }



        /// <summary>
        /// 計測器が使用した scale factor の数 
        /// </summary>
        public short totalNumberScaleFactorsUsed { get; set; }



        /// <summary>
        /// 各 scale factor で つくられたデータ点の数
        /// </summary>
        public int totalDataPointsUsingScaleFactor { get; set; }



        /// <summary>
        /// データ点の値を実際の値にするときの除数となる数値
        /// （例. scale factorが2であれば、データ点の値は2で割り、実際の値をとる）
        /// </summary>
        public short scaleFactor { get; set; }



        /// <summary>
        /// scale factorに対するデータの列
        /// </summary>
        public List<int> dataForScaleFactor { get; set; }


        /// <summary>
        /// All counts and scaleFactor start at 0. A divide by scaleFactor before a block is read
        /// would divide by zero.
        /// </summary>
        public CDataPointsBlock()
        {
            dataPointBlodkId = "";
            numOfDataPoints = 0;
            totalNumberScaleFactorsUsed = 0;
            totalDataPointsUsingScaleFactor = 0;
            scaleFactor = 0;
            dataForScaleFactor = new List<int>();
        }
    }
}
