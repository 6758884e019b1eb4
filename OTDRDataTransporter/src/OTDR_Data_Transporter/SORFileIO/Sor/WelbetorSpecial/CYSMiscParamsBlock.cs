/*
 * Stands for the vendor-specific Miscellaneous block; it has no fields and an empty constructor.
 */
namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのMiscellaneousブロック内データ
    /// </summary>
    public class CYSMiscParamsBlock
    {
        public CYSMiscParamsBlock()
        {
            
        }
    }
}
