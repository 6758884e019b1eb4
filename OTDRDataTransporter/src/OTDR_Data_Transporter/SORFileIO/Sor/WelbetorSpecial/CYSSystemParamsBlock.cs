/*
 * Stands for the vendor-specific SystemParameter block; it has no fields and an empty constructor.
 */
namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのSystemParameterブロック内データ
    /// </summary>
    public class CYSSystemParamsBlock
    {
        public CYSSystemParamsBlock()
        {
            
        }
    }
}
