namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのMAPブロックのヘッダ部
    /// </summary>
    public class CYSMapBlockHeader
    {
        /// <summary>
        /// Map Blockの名前
        /// </summary>
        public string mapBlockId { get; set; }



        /// <summary>
        /// Mapブロックのバージョン
        /// </summary>
        public short revisionNumber { get; set; }



        /// <summary>
        /// ブロックのサイズ（単位：バイト[byte]）
        /// </summary>
        public int mapBlockSize { get; set; }



        /// <summary>
        /// ブロックの数
        /// </summary>
        public short numberOfBlocks { get; set; }



        /// <summary>
        /// revisionNumber is a short here, while the standard CMapBlockHeader uses int.
        /// </summary>
        public CYSMapBlockHeader()
        {
            mapBlockId = "";
            revisionNumber = 0;
            mapBlockSize = 0;
            numberOfBlocks = 0;
        }
    }
}
