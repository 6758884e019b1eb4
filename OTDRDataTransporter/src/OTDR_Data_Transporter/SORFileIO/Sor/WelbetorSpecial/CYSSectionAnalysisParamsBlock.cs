/*
 * Stands for the vendor-specific SectionAnalysisParameter block; it holds no fields, and its
 * constructor does nothing.
 */
namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのSectionAnalysisParameterブロック内データ
    /// </summary>
    public class CYSSectionAnalysisParamsBlock
    {
        public CYSSectionAnalysisParamsBlock()
        {
            
        }
    }
}
