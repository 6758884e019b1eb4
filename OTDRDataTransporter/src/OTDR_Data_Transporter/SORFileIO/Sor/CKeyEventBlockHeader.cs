namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルのKey Eventブロック内のヘッダ部データ
    /// </summary>
    public class CKeyEventBlockHeader
    {
        /// <summary>
        /// Key Eventブロック識別名  
        /// </summary>
        public string keyEventBlockId { get; set; }



        /// <summary>
        /// Key Eventのイベント数  
        /// </summary>
        public short numberOfKeyEvents { get; set; }

       

        /// <summary>
        /// numberOfKeyEvents is a short, so it can hold no more than 32767 events.
        /// </summary>
        public CKeyEventBlockHeader()
        {
            keyEventBlockId = "";
            numberOfKeyEvents = 0;
        }
    }
}
