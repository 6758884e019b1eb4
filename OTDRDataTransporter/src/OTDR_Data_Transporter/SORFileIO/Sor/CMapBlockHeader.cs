namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルのMapブロックのヘッダ部データ
    /// </summary>
    public class CMapBlockHeader
    {
        /// <summary>
        /// Map Blockの名前（デフォルトMapの場合は"Map"）
        /// </summary>
        public string mapBlockId { get; set; }



        /// <summary>
        /// Mapブロックのバージョンを数値化したもの（デフォルトMapの場合は"480"）
        /// </summary>
        public int revisionNumber { get; set; }



        /// <summary>
        /// Mapブロックのサイズ（単位：バイト[byte]、デフォルトMapの場合は"-1"）
        /// </summary>
        public int mapBlockSize { get; set; }



        /// <summary>
        /// Mapとして登録されているブロック数（Mapブロックを除く）
        /// </summary>
        public short numberOfBlocks { get; set; }



        /// <summary>
        /// A header that was never read shows mapBlockSize as 0, not the -1 used for the default
        /// Map.
        /// </summary>
        public CMapBlockHeader()
        {
            mapBlockId = "";
            revisionNumber = 0;
            mapBlockSize = 0;
            numberOfBlocks = 0;
        }
    }
}
