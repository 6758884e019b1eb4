/*
 * Stands for the vendor-specific MultiAcquisition Parameter block; it has no fields and an empty
 * constructor.
 */
namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのMultiAcquisition Parameterブロック内データ
    /// </summary>
    public class CYSMultiAcqParamsBlock
    {
        public CYSMultiAcqParamsBlock()
        {
            
        }
    }
}
