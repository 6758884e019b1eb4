/*
 * Base for markers placed on a waveform plot at a sample index. It converts between sample indices
 * and pixels using the waveform's visible distance window (distanceStart, distanceLen) and dB
 * window (drawDbMax, drawDbLen). SetX and SetIndex clamp the index into the data range.
 * CalcItemPoint stores the resulting pixel position for subclasses, which implement drawing, hit
 * testing and touch handling. The sample spacing is derived once, in the constructor, from
 * distanceRangeMax and the sample count.
 */
using OTDR_Data_Transporter.OTDRCore;
using Android.Graphics;
using Android.Util;
using Android.Content;
using Android.Views;
using OTDR_Data_Transporter.Droid.Activity.WaveformActivity.Display;

namespace OTDR_Data_Transporter.Droid.Activity.WaveformActivity
{
    public abstract class CWaveformItem
    {
        protected Android.Content.Context m_context;
        protected OTDR_Data_Transporter.OTDRCore.CWaveform m_waveform;
        /// <summary>
        /// Pixel position of the item, written only by CalcItemPoint; 0 until it first runs.
        /// </summary>
        protected float m_pointerX;
        protected float m_pointerY;

        public delegate void WaveformItemEventHandler(CWaveformItem item);
        public WaveformItemEventHandler OnMoved { get; set; }
        public WaveformItemEventHandler OnTapped { get; set; }
        /// <summary>
        /// Starts at 0 and is changed only through SetIndex, which keeps it inside the data range.
        /// </summary>
        public int index { get; private set; }
        public bool isTouched { get; set; }
        public bool isVisible { get; set; }
        public CWaveformView.DISPLAY_MODE displayMode { get; set; }

        /// <summary>
        /// Distance per sample, fixed at construction; distanceRangeMax 10 with 5000 samples gives
        /// 0.002.
        /// </summary>
        private double m_interval;


        public CWaveformItem(Android.Content.Context context, OTDR_Data_Transporter.OTDRCore.CWaveform waveform)
        {
            index = 0;
            OnMoved = null;
            OnTapped = null;
            isTouched = false;
            isVisible = false;

            m_context = context;
            m_waveform = waveform;
            displayMode = CWaveformView.DISPLAY_MODE.OTHER;

            m_pointerX = 0;
            m_pointerY = 0;

            m_interval = m_waveform.distanceRangeMax / m_waveform.waveData.Count;
        }


        // タップした位置から対応するデータ番号を更新して位置を追従させる
        public void SetX(float x, int waveformWidth, int waveformHeight)
        {
            // Pixel to index through ConvertPixelXToIndex, then clamped by the virtual SetIndex.
            SetIndex(ConvertPixelXToIndex(x, waveformWidth));
        }


        // 指定したデータ番号にアイテムを追従させる
        public virtual void SetIndex(int index)
        {
            // Clamps to the first or last sample. With 5000 samples, -3 becomes 0 and 7000 becomes
            // 4999.
            int dataNum = m_waveform.waveData.Count;    // 波形データ個数
            if (index < 0)
            {
                this.index = 0;
            }
            else if (dataNum <= index)
            {
                this.index = dataNum - 1;
            }
            else
            {
                this.index = index;
            }
        }


        /// <summary>
        /// Must run before m_pointerX or m_pointerY are used; CCursor calls it at the start of each
        /// draw.
        /// </summary>
        public virtual void CalcItemPoint(int waveformWidth, int waveformHeight)
        {
            m_pointerX = ConvertIndexToPixelX(index, waveformWidth);
            m_pointerY = ConvertIndexToPixelY(index, waveformHeight);
        }


        /// <summary>
        /// Tests the sample's own X distance against the visible window, bounds included.
        /// </summary>
        public bool CheckIsItemDrawingRangeHorizontal(int itemIndex)
        {
            bool ret = false;

            double posx = m_waveform.waveData[itemIndex].X;
            double horizontalMin = m_waveform.distanceStart;
            double horizontalMax = m_waveform.distanceStart + m_waveform.distanceLen;

            if ((horizontalMin <= posx) && (posx <= horizontalMax))
            {
                ret = true;
            }
            return ret;
        }


        public bool CheckIsItemDrawingRangeVertical(int itemIndex)
        {
            bool ret = false;

            double posy = m_waveform.waveData[itemIndex].Y;
            // The visible dB band runs from drawDbMax - drawDbLen up to drawDbMax, inclusive.
            double verticalMin = m_waveform.drawDbMax - m_waveform.drawDbLen;
            double verticalMax = m_waveform.drawDbMax;

            if ((verticalMin <= posy) && (posy <= verticalMax))
            {
                ret = true;
            }
            return ret;
        }


        // index（波形データ上の位置）をPixelX（表示画面位置：横）に変換する
        public float ConvertIndexToPixelX(int index, int waveformWidth)
        {
            // With width 1000, distanceLen 5, distanceStart 2 and interval 0.002, index 1500 sits
            // at distance 3, which is 1 past the start and maps to 200 px. Samples before
            // distanceStart give negative x.
            return (float)(waveformWidth / m_waveform.distanceLen * (index * m_interval - m_waveform.distanceStart));
        }


        // index（波形データ上の位置）をPixelY（表示画面位置：縦）に変換する
        public float ConvertIndexToPixelY(int index, int waveformHeight)
        {
            // Measures down from the top, so drawDbMax maps to 0. For example, height 400,
            // drawDbLen 40 and drawDbMax 30 put a 20 dB sample at 100 px.
            double posy = m_waveform.waveData[index].Y;
            var scale = waveformHeight / m_waveform.drawDbLen;
            return (float)((m_waveform.drawDbMax - posy) * scale);
        }


        // PixelX（表示画面位置：横）をindex（波形データ上の位置）に変換する
        public int ConvertPixelXToIndex(float pixel, int waveformWidth)
        {
            // Inverse of ConvertIndexToPixelX, with the spacing recomputed from the current
            // values. With the example above, the left edge is 1000.5, truncated to 1000. 2500
            // samples span 1000 px, so 0.4 px per sample. Pixel 200 gives 500.5, truncated to 500,
            // for a total of 1500. The result is not clamped; SetX leaves that to SetIndex.
            int dataNum = m_waveform.waveData.Count;    // 波形データ個数

            double interval = m_waveform.distanceRangeMax / dataNum;

            double initialIndex = m_waveform.distanceStart / interval + 0.5;
            double distanceByIndex = m_waveform.distanceLen / interval;
            double pixelByIndex = waveformWidth / distanceByIndex;

            double roughtIndex = (pixel / pixelByIndex) + 0.5;


            return (int)initialIndex + (int)roughtIndex;
        }

        /// <summary>
        /// Subclass contract: draw the item, report whether a tap hits it, and react to touch
        /// events on the plot.
        /// </summary>
        public abstract void DrawItem(Canvas canvas, CWaveformView.DISPLAY_MODE displayMode, int waveformWidth, int waveformHeight);
        public abstract bool CheckTapPoint(CWaveformView.DISPLAY_MODE displayMode, float tapX, float tapY, int waveformWidth, int waveformHeight);
        public abstract void OnTouchEvent(MotionEvent e, int waveformWidth, int waveformHeight);
    }
}
