/*
 * Draws a crosshair cursor on the waveform at the sample chosen by the inherited index. Its label
 * shows the distance from the reference event and the sample's level in dB. DrawItem recomputes
 * the position and label on every draw through CalcItemPoint. CheckTapPoint makes the cursor
 * visible when a tap lands near it. OnTouchEvent moves the cursor on a drag and paints it red
 * while the finger moves, then black on release.
 */
using Android.Graphics;
using Android.Util;
using Android.Views;
using OTDR_Data_Transporter.Droid.Activity.WaveformActivity.Display;

namespace OTDR_Data_Transporter.Droid.Activity.WaveformActivity
{
    public class CCursor : CWaveformItem
    {
        /// <summary>
        /// Line paint whose color OnTouchEvent switches between red and black, so the drag state
        /// shows on the next draw.
        /// </summary>
        private Paint m_cursorPaint;
        private Paint m_textPaint;

        private float m_textX;
        /// <summary>
        /// Fixed text baseline of 80 density-independent pixels from the top, computed once; only
        /// the label's x follows the cursor.
        /// </summary>
        private int m_textY;
        /// <summary>
        /// Label text, rebuilt by each CalcItemPoint call; it stays empty until the first one.
        /// </summary>
        private string m_distance;


        public CCursor(Android.Content.Context context, OTDR_Data_Transporter.OTDRCore.CWaveform waveform) : base(context, waveform)
        {
            m_cursorPaint = new Paint();
            m_cursorPaint.Color = Color.Black;
            m_cursorPaint.StrokeWidth = 2;
            m_cursorPaint.TextSize = 14;

            m_textPaint = new Paint();
            m_textPaint.Color = Color.Black;
            var displayMetrics = m_context.Resources.DisplayMetrics;
            // Scaling by Density keeps the label at 14 dp; at density 2 the text is 28 px.
            m_textPaint.TextSize = displayMetrics.Density * 14;
            m_textPaint.AntiAlias = true;

            m_textX = 0;
            m_textY = (int)(displayMetrics.Density * 80);
            m_distance = "";
        }


        public override void CalcItemPoint(int waveformWidth, int waveformHeight)
        {
            base.CalcItemPoint(waveformWidth, waveformHeight);

            // Negative when the cursor lies before the reference event. The value is read as
            // kilometres by the formatting below.
            double relativeDistance = m_waveform.waveData[index].X - m_waveform.eventList.refEvent.distance;

            string distance;
            // Magnitudes under 1 are shown in metres: 0.2534 becomes "253.4m", while -1.5 becomes
            // "-1.500km". Exactly 1 or -1 falls to the km branch.
            if ((-1 < relativeDistance) && (relativeDistance < 1))
            {
                distance = (relativeDistance * 1000).ToString("F1") + "m";
            }
            else
            {
                distance = relativeDistance.ToString("F3") + "km";
            }

            string db = m_waveform.waveData[index].Y.ToString("F1") + "dB";
            m_distance = distance + " " + db;

            float distMeasureWidth = m_textPaint.MeasureText(m_distance);
            // Right of the middle (integer half-width), the label ends at the cursor so it stays
            // inside the view. For example, width 800, pointer 600 and text width 150 give textX
            // 450.
            if (m_pointerX > waveformWidth / 2)
            {
                m_textX = m_pointerX - distMeasureWidth;
            }
            else
            {
                m_textX = m_pointerX;
            }
        }


        public override void DrawItem(Canvas canvas, CWaveformView.DISPLAY_MODE displayMode, int waveformWidth, int waveformHeight)
        {
            // A hidden cursor skips recalculation as well as drawing.
            if (false == isVisible) return;

            CalcItemPoint(waveformWidth, waveformHeight);

            // Vertical line over the full height at the sample's x, and horizontal line over the
            // full width at its dB level.
            canvas.DrawLine(m_pointerX, 0, m_pointerX, waveformHeight, m_cursorPaint);
            canvas.DrawLine(0, m_pointerY, waveformWidth, m_pointerY, m_cursorPaint);

            canvas.DrawText(m_distance, m_textX, m_textY, m_textPaint);
        }


        public override bool CheckTapPoint(CWaveformView.DISPLAY_MODE displayMode, float tapX, float tapY, int waveformWidth, int waveformHeight)
        {
            bool ret = false;
            var displayMetrics = m_context.Resources.DisplayMetrics;

            // The hit zone lies below 47 dp from the top and within 80 raw (unscaled) pixels
            // either side of the cursor. Both bounds are strict.
            float tapAreaYMin = displayMetrics.Density * 47;
            int tapAreaXRange = 80;

            // Computed from index directly, so the test works even before the first draw has set
            // m_pointerX.
            float itemPixelX = ConvertIndexToPixelX(index, waveformWidth);

            if ((itemPixelX - tapAreaXRange < tapX) && (tapX < itemPixelX + tapAreaXRange) &&
                (tapAreaYMin < tapY))
            {
                ret = true;
                // A hit also shows the cursor; a miss leaves isVisible unchanged.
                isVisible = true;
            }
            return ret;
        }


        /// <summary>
        /// Down does nothing. Move clamps the finger's x to a sample through SetX and marks the
        /// cursor red. Up restores black. The new position appears on the next DrawItem.
        /// </summary>
        public override void OnTouchEvent(MotionEvent e, int waveformWidth, int waveformHeight)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    break;
                case MotionEventActions.Up:
                    m_cursorPaint.Color = Color.Black;
                    break;
                case MotionEventActions.Move:
                    SetX(e.GetX(), waveformWidth, waveformHeight);
                    m_cursorPaint.Color = Color.Red;
                    break;
                default:
                    break;
            }
        }


        
    }
}
