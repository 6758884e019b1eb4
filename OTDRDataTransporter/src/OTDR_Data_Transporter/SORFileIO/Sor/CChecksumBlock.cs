/*
 * Stands for the checksum block but holds no data; its constructor does nothing.
 */
namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルに記載されているChecksumブロック内データ
    /// </summary>
    public class CChecksumBlock
    {

        public CChecksumBlock()
        {

        }
    }
}
