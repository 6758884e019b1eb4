namespace FlashAirClient
{
    /// <summary>
    /// Exif のオリエンテーション値を保持します。
    /// </summary>
    public enum ExifOientation : int
    {
        /// <summary>
        /// 正位置
        /// </summary>
        Horizontal = 1,

        /// <summary>
        /// 左右反転
        /// </summary>
        MirrorHorizontal = 2,

        /// <summary>
        /// 180度回転
        /// </summary>
        Rotate180,

        /// <summary>
        /// 上下反転
        /// </summary>
        MirrorVertical,

        /// <summary>
        /// 90度反時計周りに回転して左右反転
        /// </summary>
        MirrorHhorizontalAndRotate270CW,

        /// <summary>
        /// 反時計周りに90度回転
        /// </summary>
        Rotate90CW,

        /// <summary>
        /// 90度時計周りに回転して左右反転
        /// </summary>
        MirrorHorizontalAndRotate90CW,

        /// <summary>
        /// 時計周りに90度回転
        /// </summary>
        Rotate270CW,
    }
}
