/*
 * A blue vertical marker line with a text label, shown only in analysis mode, that the user can
 * drag. The view makes two, labelled 1 and 2. A down within 80 px of one makes it the touched
 * item, and each later move places it at the touch x.
 */
using Android.Graphics;
using Android.Views;
using OTDR_Data_Transporter.Droid.Activity.WaveformActivity.Display;

namespace OTDR_Data_Transporter.Droid.Activity.WaveformActivity
{
    /// <summary>
    /// Marker line with its label, shown in the analysis mode; it follows drags.
    /// </summary>
    public class CMarker : CWaveformItem
    {
        private Paint m_markerPaint;
        private Paint m_textPaint;
        private string m_label;

        public CMarker(Android.Content.Context context, OTDR_Data_Transporter.OTDRCore.CWaveform waveform, string label) : base(context, waveform)
        {
            m_label = label;

            m_markerPaint = new Paint();
            m_markerPaint.Color = Color.Blue;
            m_markerPaint.StrokeWidth = 2;

            m_textPaint = new Paint();
            m_textPaint.Color = Color.Blue;
            m_textPaint.TextSize = m_context.Resources.DisplayMetrics.Density * 14;
            m_textPaint.AntiAlias = true;
        }

        public override void DrawItem(Canvas canvas, CWaveformView.DISPLAY_MODE displayMode, int waveformWidth, int waveformHeight)
        {
            if (false == isVisible || displayMode != CWaveformView.DISPLAY_MODE.ANALYSIS) return;

            CalcItemPoint(waveformWidth, waveformHeight);
            canvas.DrawLine(m_pointerX, 0, m_pointerX, waveformHeight, m_markerPaint);
            // The label's baseline is two text sizes down, e.g. 56 px at density 2.
            canvas.DrawText(m_label, m_pointerX, m_textPaint.TextSize * 2, m_textPaint);
        }

        public override bool CheckTapPoint(CWaveformView.DISPLAY_MODE displayMode, float tapX, float tapY, int waveformWidth, int waveformHeight)
        {
            float itemPixelX = ConvertIndexToPixelX(index, waveformWidth);
            // The hit zone is twice as wide as an event marker's: at pixel 300, taps with 220 < x
            // < 380 hit; tapY is ignored.
            return isVisible && displayMode == CWaveformView.DISPLAY_MODE.ANALYSIS &&
                (itemPixelX - 80 < tapX) && (tapX < itemPixelX + 80);
        }

        public override void OnTouchEvent(MotionEvent e, int waveformWidth, int waveformHeight)
        {
            // Down and Up leave the position alone, so touching the marker near its line does not
            // make it jump; only moves go through SetX with the touch x.
            if (e.Action == MotionEventActions.Move)
            {
                SetX(e.GetX(), waveformWidth, waveformHeight);
            }
        }
    }
}
