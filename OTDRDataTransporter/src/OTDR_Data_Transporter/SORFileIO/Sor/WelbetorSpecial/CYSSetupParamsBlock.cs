namespace OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial
{
    /// <summary>
    /// Welbetor独自規格 QXFファイルのSetup Parameterブロック内データ
    /// </summary>
    public class CYSSetupParamsBlock
    {
        /// <summary>
        /// Has no fields: this block is not kept.
        /// </summary>
        public CYSSetupParamsBlock()
        {
            
        }
    }
}
