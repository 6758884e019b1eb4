namespace FlashAirClient
{
    /// <summary>
    /// 空きセクタ情報
    /// </summary>
    public class FreeSectorInfo
    {
        /// <summary>
        /// 空きセクタ数
        /// </summary>
        public long Free { get; set; }

        /// <summary>
        /// 総セクタ数
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        /// セクタサイズ
        /// </summary>
        public int SectorSize { get; set; }
        /// <summary>
        /// Bytes equal sectors times SectorSize, for example 1000 × 512 = 512000.
        /// </summary>
        public FreeSectorInfo()
        {
        }
    }
}
