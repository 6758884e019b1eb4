/*
 * Holds the key-event footer values: end-to-end loss and optical return loss, each with a list of
 * the marker positions used to measure it. The constructor zeroes both numbers and creates empty
 * lists, so readers can add positions without null checks.
 */
using System.Collections.Generic;

namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルのKey Event Blockブロック内のフッタ部データ
    /// </summary>
    public class CKeyEventBlockFooter
    {
        /// <summary>
        /// この光ファイルの始点から終点までのロス量
        /// </summary>
        public int endToEndLoss { get; set; }



        /// <summary>
        /// 始点から終点までのロスを計測する際に使われるマーカーの位置
        /// </summary>
        public List<int> endToEndMarkerPositions { get; set; }



        /// <summary>
        /// 光が始点から終点まで行く間に反射された光の割合
        /// </summary>
        public int opticalReturnLoss { get; set; }


        /// <summary>
        /// 光が始点から終点まで行く間に反射された光の割合を計測するときのマーカー位置
        /// </summary>
        public List<int> opticalReturnLossMarkerPositions { get; set; }



        public CKeyEventBlockFooter()
        {
            endToEndLoss = 0;
            endToEndMarkerPositions = new List<int>();
            opticalReturnLoss = 0;
            opticalReturnLossMarkerPositions = new List<int>();
        }
    }
}
