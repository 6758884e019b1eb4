using System.Collections.Generic;

namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのEvent Parameterブロック内のデータ
    /// </summary>
    public class CYSEventParamsBlock
    {
        /// <summary>
        /// ブロック内ID（"EVTParams"）
        /// </summary>
        public string blockId { get; set; }



        /// <summary>
        /// イベント数
        /// </summary>
        public short numberOfEvents { get; set; }



        /// <summary>
        /// 屈折率（[x100000]）各イベント区間の屈折率
        /// </summary>
        public List<int> indexOfRefractions { get; set; }



        /// <summary>
        /// テータルロス（[dBx1000]）イベント発生点までの信号損失
        /// </summary>
        public List<int> totalLosses { get; set; }



        /// <summary>
        /// イベントコードの有効:true 無効:false
        /// </summary>
        public bool isEventCodeInfoOn { get; set; }



        /// <summary>
        /// イベントコード
        /// </summary>
        public List<int> eventCodes { get; set; }



        /// <summary>
        /// numberOfEvents and the three lists are separate values. Nothing here keeps the list
        /// lengths equal to the count.
        /// </summary>
        public CYSEventParamsBlock()
        {
            blockId = "";
            numberOfEvents = 0;
            indexOfRefractions = new List<int>();
            totalLosses = new List<int>();
            isEventCodeInfoOn = false;
            eventCodes = new List<int>();
        }
    }
}
