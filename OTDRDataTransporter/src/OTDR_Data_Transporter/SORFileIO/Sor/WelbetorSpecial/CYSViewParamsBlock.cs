/*
 * Stands for the vendor-specific ViewParameter block; it has no fields and an empty constructor.
 */
namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのViewParameterブロック内データ
    /// </summary>
    public class CYSViewParamsBlock
    {
        public CYSViewParamsBlock()
        {
            
        }
    }
}
