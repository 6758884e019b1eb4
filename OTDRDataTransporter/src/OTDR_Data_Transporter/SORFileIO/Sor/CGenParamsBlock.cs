namespace OTDR_Data_Transporter.SORFileIO.Sor
{
    /// <summary>
    /// Bellcore SORファイルの General Parametersブロック内のデータ
    /// </summary>
    public class CGenParamsBlock
    {
        /// <summary>
        /// General Parameterブロック識別名
        /// </summary>
        public string genParamsBlockId { get; set; }
        


        /// <summary>
        /// ブロック内テキスト表現に使われている言語
        /// （EN(英語)）
        /// </summary>
        public string languageCode { get; set; }
        


        /// <summary>
        /// 光ファイルケーブル識別子
        /// </summary>
        public string cableId { get; set; }
        


        /// <summary>
        /// テストされた光ファイル識別子
        /// </summary>
        public string fiberId { get; set; }
        


        /// <summary>
        /// テストされた光ファイルの型
        /// （0001 = single mode fiber(デフォルト),0002 multimode, 0003 dispersion-shifted single-mode, 0004 non-zero dispersion-shifted single-mode）
        /// </summary>
        public short fiberType { get; set; }
        


        /// <summary>
        /// テストに使われる光源の公称波長
        /// </summary>
        public short nominalWavelength { get; set; }
        


        /// <summary>
        /// テストされた光ファイルの始点の位置
        /// （2001=Manhole, 2002=Pole, 2002 = Pole,…. など）
        /// </summary>
        public string originatingLocation { get; set; }
        


        /// <summary>
        /// テストされた光ファイルの終点の位置
        /// （2001=Manhole, 2002=Pole, 2002 = Pole,…. など）
        /// </summary>
        public string terminatingLocation { get; set; }
        


        /// <summary>
        /// OSPケーブル種別コード
        /// </summary>
        public string cableCode { get; set; }

        /// <summary>
        /// 現在、Continuous Data(動的記録測定データ)と、
        /// Discrete Data(静的記録測定データ)のどちらがカレントデータか識別するために使われる
        /// （vCD=経過時間(ロケーション＝遠端時間)のデータポイント,vDD=距離(ロケーション=ブロック)のデータポイント）
        /// </summary>
        public string currentDataFlag { get; set; }

        /// <summary>
        /// メーターで指定されたオフセット
        /// </summary>
        public int userOffset { get; set; }

        /// <summary>
        /// メーターで指定されたオフセット(表示単位長さ)
        /// </summary>
        public int userOffsetDistance { get; set; }

        /// <summary>
        /// OTDRを操作した人の識別
        /// </summary>
        public string operatorName { get; set; }

        /// <summary>
        /// 光ファイルを測定した時の一般的なコメント
        /// </summary>
        public string comment { get; set; }



        /// <summary>
        /// Every text field starts as "" and every number as 0, whether or not the block was read.
        /// </summary>
        public CGenParamsBlock()
        {
            genParamsBlockId = "";
            languageCode = "";
            cableId = "";
            fiberId = "";
            fiberType = 0;
            nominalWavelength = 0;
            originatingLocation = "";
            terminatingLocation = "";
            cableCode = "";
            currentDataFlag = "";
            userOffset = 0;
            userOffsetDistance= 0;
            operatorName = "";
            comment = "";
        }
    }
}
