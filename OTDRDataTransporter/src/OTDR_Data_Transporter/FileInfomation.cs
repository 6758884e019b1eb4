namespace OTDR_Data_Transporter
{
    /// <summary>
    /// ファイル/ディレクトリの情報
    /// </summary>
    public class FileInfomation
    {
        /// <summary>
        /// 名前
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// パス
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// タイムスタンプ
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// ディレクトリか否か
        /// </summary>
        public bool isDir { get; set; }

        /// <summary>
        /// Both accessors overwrite time with "", so only instances built elsewhere keep the
        /// "YYYY/MM/DD" placeholder.
        /// </summary>
        public FileInfomation()
        {
            name = "";
            path = "";
            time = "YYYY/MM/DD";
            isDir = false;
        }
    }
}
