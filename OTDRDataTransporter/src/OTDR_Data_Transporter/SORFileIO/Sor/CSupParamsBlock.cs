namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルのSupplmentary Parametersブロック内のデータ
    /// </summary>
    public class CSupParamsBlock
    {
        /// <summary>
        /// Has no fields: supplementary parameters are not kept.
        /// </summary>
        public CSupParamsBlock()
        {
            
        }
    }
}
