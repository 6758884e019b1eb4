/*
 * Draws one event's position on the trace in event mode: a dashed vertical line with the event
 * number near the top, gray, or red when the view marks it current. The view builds one per event
 * from the sample index of that event's M2 marker, sets isCurrent through SetCurrentEvent, and
 * asks it to draw and to hit-test; drags leave it where it is.
 */
using Android.Graphics;
using Android.Views;
using OTDR_Data_Transporter.Droid.Activity.WaveformActivity.Display;

namespace OTDR_Data_Transporter.Droid.Activity.WaveformActivity
{
    /// <summary>
    /// Dashed line at an event with its event number, shown in the event mode; the current event's
    /// marker is drawn red.
    /// </summary>
    public class CEventMarker : CWaveformItem
    {
        /// <summary>
        /// Dashes of 10 px on and 10 px off; its colour is chosen again at every draw from
        /// isCurrent.
        /// </summary>
        private Paint m_markerPaint;
        private Paint m_textPaint;

        public string eventNo { get; private set; }
        public bool isCurrent { get; set; }

        public CEventMarker(Android.Content.Context context, OTDR_Data_Transporter.OTDRCore.CWaveform waveform, string eventNo, int index) : base(context, waveform)
        {
            this.eventNo = eventNo;
            SetIndex(index);
            isVisible = true;

            m_markerPaint = new Paint();
            m_markerPaint.StrokeWidth = 2;
            m_markerPaint.SetPathEffect(new DashPathEffect(new float[] { 10, 10 }, 0));

            m_textPaint = new Paint();
            m_textPaint.TextSize = m_context.Resources.DisplayMetrics.Density * 14;
            m_textPaint.AntiAlias = true;
        }

        public override void DrawItem(Canvas canvas, CWaveformView.DISPLAY_MODE displayMode, int waveformWidth, int waveformHeight)
        {
            if (false == isVisible || displayMode != CWaveformView.DISPLAY_MODE.EVENT) return;

            CalcItemPoint(waveformWidth, waveformHeight);
            // The text takes the line's colour, so the number of the current event is red too.
            m_markerPaint.Color = isCurrent ? Color.Red : Color.Gray;
            m_textPaint.Color = m_markerPaint.Color;
            canvas.DrawLine(m_pointerX, 0, m_pointerX, waveformHeight, m_markerPaint);
            // The baseline sits one text size below the top, e.g. 28 px at density 2, so the
            // number shows just under the upper edge.
            canvas.DrawText(eventNo, m_pointerX, m_textPaint.TextSize, m_textPaint);
        }

        public override bool CheckTapPoint(CWaveformView.DISPLAY_MODE displayMode, float tapX, float tapY, int waveformWidth, int waveformHeight)
        {
            // Works from the index, not from the last drawn position, so the hit zone follows the
            // current width; at pixel 300, taps with 260 < x < 340 hit, and tapY is not checked.
            float itemPixelX = ConvertIndexToPixelX(index, waveformWidth);
            return isVisible && displayMode == CWaveformView.DISPLAY_MODE.EVENT &&
                (itemPixelX - 40 < tapX) && (tapX < itemPixelX + 40);
        }

        /// <summary>
        /// Empty, so an event marker does not move when dragged.
        /// </summary>
        public override void OnTouchEvent(MotionEvent e, int waveformWidth, int waveformHeight)
        {
        }
    }
}
