/*
 * Gathers every block read from one SOR file. This includes the standard map, general, data-point,
 * fixed-parameter and key-event blocks, plus a separate set of vendor-specific map, analysis,
 * event and acquisition blocks. The constructor gives each property an empty instance or empty
 * list, so consumers find no null unless a setter assigns one.
 */
using System.Collections.Generic;

using OTDR_Data_Transporter.SORFileIO.Sor;
using OTDR_Data_Transporter.SORFileIO.Sor.WelbetorSpecial;

namespace OTDR_Data_Transporter.SORFileIO
{
    public class CSorVer2
    {
        public CMapBlockHeader mapBlockHeader { get; set; }
        public List<CMapBlock> mapBlock { get; set; }
        public CGenParamsBlock genParamsBlock { get; set; }
        public CDataPointsBlock dataPointsBlock { get; set; }
        public CFixedParamsBlock fixedParamsBlock { get; set; }
        public CKeyEventBlockHeader keyEventBlockHeader { get; set; }
        public List<CKeyEventBlock> keyEventBlock { get; set; }
        public CKeyEventBlockFooter keyEventBlockFooter { get; set; }

        /// <summary>
        /// The vendor-specific blocks are kept apart from the standard ones and have their own map
        /// header and entries.
        /// </summary>
        public CYSMapBlockHeader YSMapBlockHeader { get; set; }
        public List<CYSMapBlock> YSMapBlock { get; set; }
        public CYSAnalysisParamsBlock YSAnalysisParamsBlock { get; set; }
        public CYSEventParamsBlock YSEventParamsBlock { get; set; }
        public CYSAcqParamsBlock YSAcqParamsBlock { get; set; }

        public CSorVer2()
        {
            mapBlockHeader = new CMapBlockHeader();
            mapBlock = new List<CMapBlock>();
            genParamsBlock = new CGenParamsBlock();
            dataPointsBlock = new CDataPointsBlock();
            fixedParamsBlock = new CFixedParamsBlock();
            keyEventBlockHeader = new CKeyEventBlockHeader();
            keyEventBlock = new List<CKeyEventBlock>();
            keyEventBlockFooter = new CKeyEventBlockFooter();

            YSMapBlockHeader = new CYSMapBlockHeader();
            YSMapBlock = new List<CYSMapBlock>();
            YSAnalysisParamsBlock = new CYSAnalysisParamsBlock();
            YSEventParamsBlock = new CYSEventParamsBlock();
            YSAcqParamsBlock = new CYSAcqParamsBlock();
        }
    }
}
