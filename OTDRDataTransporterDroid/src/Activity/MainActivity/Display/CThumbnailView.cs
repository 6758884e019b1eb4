/*
 * Draws a small preview of a waveform. The constructor divides each integer data point by 1000 and
 * keeps the results in a float list. OnDraw scales that list to the view's size and draws it as
 * connected line segments, then adds a solid border and a dashed grid of 10 columns by 8 rows.
 * Drawing needs at least two points, because the first segment reads index 1.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

using OTDR_Data_Transporter.OTDRCore;

namespace OTDR_Data_Transporter.Droid.Activity.MainActivity.Display
{
    class CThumbnailView : View
    {
        private const int GRIDNUM_VERTICAL = 10;
        private const int GRIDNUM_HORIZONTAL = 8;

        private Context m_context;
        private List<float> m_waveDatas;

        public CThumbnailView(Context context, List<int> dataPoints)
            : base(context)
        {
            m_context = context;
            m_waveDatas = new List<float>();
            for(int i = 0; i < dataPoints.Count; i++)
            {
                // Example: a raw value of 12345 is stored as 12.345.
                m_waveDatas.Add((float)(dataPoints[i] / 1000.0));
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            float maxWaveData = m_waveDatas.Max();
            float dataLength = m_waveDatas.Count;

            // Example: a 400-pixel-wide view with 200 points spaces them 2 pixels apart; with a
            // maximum of 20 and a height of 100, each unit is 5 pixels, so a value of 10 is drawn
            // at y = 50. Canvas y grows downward, so larger values are drawn lower.
            float datapointScale = Width / dataLength;
            float waveFormScale = Height / maxWaveData;

            // 波形
            Paint paint = new Paint();
            paint.Color = Color.Black;
            paint.StrokeWidth = 2.0f;
            paint.SetStyle(Paint.Style.Stroke);
            paint.AntiAlias = true;

            // 始点
            canvas.DrawLine(0, waveFormScale * m_waveDatas[0], datapointScale, waveFormScale * m_waveDatas[1], paint);

            // 中点
            for (int i = 1; i < dataLength - 1; i++)
            {
                // Joins point i to point i + 1; together with the first segment drawn before the
                // loop, every neighbouring pair from point 0 to the last point is connected.
                canvas.DrawLine(datapointScale * i, waveFormScale * m_waveDatas[i], datapointScale * (i + 1), waveFormScale * m_waveDatas[i + 1], paint);
            }

            // 枠線
            canvas.DrawLine(0, 0, 0, Height, paint);
            canvas.DrawLine(0, 0, Width, 0, paint);
            canvas.DrawLine(Width, 0, Width, Height, paint);
            canvas.DrawLine(0, Height, Width, Height, paint);

            // グリッド
            double gridWidth = (double)Width / GRIDNUM_VERTICAL;
            double gridHeight = (double)Height / GRIDNUM_HORIZONTAL;

            DisplayMetrics metrics = m_context.Resources.DisplayMetrics;
            Paint grid_paint = new Paint(Android.Graphics.PaintFlags.AntiAlias);
            SetLayerType(Android.Views.LayerType.Software, grid_paint);
            grid_paint.Color = Color.Black;
            grid_paint.SetStyle(Paint.Style.Stroke);
            // Dash and gap lengths are in density-independent units, 1 dp on and 4 dp off,
            // converted to pixels using the screen density.
            grid_paint.SetPathEffect(new DashPathEffect(new float[] { metrics.Density * 1.0f, metrics.Density * 4.0f }, 0));
            grid_paint.StrokeWidth = 2.0f;

            // Nine interior lines split the width into ten columns; the border already covers both
            // edges.
            for (int i = 0; i < GRIDNUM_VERTICAL - 1; i++)
            {
                float x = (float)gridWidth * (i + 1);
                canvas.DrawLine(x, 0, x, Height, grid_paint);
            }

            for (int i = 0; i < GRIDNUM_HORIZONTAL - 1; i++)
            {
                float y = (float)gridHeight * (i + 1);
                canvas.DrawLine(0, y, Width, y, grid_paint);
            }
        }
    }

}
