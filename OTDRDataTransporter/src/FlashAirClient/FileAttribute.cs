using System;

namespace FlashAirClient
{
    /// <summary>
    /// FAT ファイルの属性を保持します。
    /// </summary>
    [Flags]
    public enum FileAttribute
    {
        /// <summary>
        /// 読み取り専用
        /// </summary>
        ReadOnly = 1,

        /// <summary>
        /// 隠し属性
        /// </summary>
        Hidden = 2,

        /// <summary>
        /// システム
        /// </summary>
        System = 4,

        /// <summary>
        /// ボリューム
        /// </summary>
        Volume = 8,

        /// <summary>
        /// ディレクトリ
        /// </summary>
        Directory = 0x10,

        /// <summary>
        /// アーカイブ
        /// </summary>
        Archive = 0x20,
    }
}
