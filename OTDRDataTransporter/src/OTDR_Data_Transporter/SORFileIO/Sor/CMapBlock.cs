namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルのMapブロック内データ
    /// </summary>
    public class CMapBlock
    {
        /// <summary>
        /// ブロック名
        /// （GenParams = General Parameters Block, DataPts = Data Points B.,
        /// FxdParams = Fixed Parameters B., KeyEvents = Key Events B.,
        /// のように4文字にしてヌル文字がついたもの）
        /// </summary>
        public string blockId { get; set; }



        /// <summary>
        /// ブロックの新旧を区別する数値（初期値[480]）
        /// </summary>
        public int revisionNumber { get; set; }



        /// <summary>
        /// ブロックのサイズ（単位：バイト[byte]）
        /// </summary>
        public int blockSize { get; set; }

       

        /// <summary>
        /// blockId keeps any trailing NUL from reading, so comparing it with a bare name needs that
        /// NUL handled.
        /// </summary>
        public CMapBlock()
        {
            blockId = "";
            revisionNumber = 0;
            blockSize = 0;
        }
    }
}
