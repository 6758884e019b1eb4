namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのMAPブロック内のデータ
    /// </summary>
    public class CYSMapBlock
    {
        /// <summary>
        /// ブロック名
        /// </summary>
        public string blockId { get; set; }



        /// <summary>
        /// ブロックのバージョン
        /// </summary>
        public short revisionNumber { get; set; }



        /// <summary>
        /// ブロックのサイズ（単位：バイト[byte]）
        /// </summary>
        public int blockSize { get; set; }



        /// <summary>
        /// revisionNumber is a short here, while the standard CMapBlock uses int.
        /// </summary>
        public CYSMapBlock()
        {
            blockId = "";
            revisionNumber = 0;
            blockSize = 0;
        }
    }
}
