namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのAdjust Parameterブロック内データ
    /// </summary>
    public class CYSAdjParamsBlock
    {
        /// <summary>
        /// Has no fields: this block is not kept.
        /// </summary>
        public CYSAdjParamsBlock()
        {
            
        }
    }
}
