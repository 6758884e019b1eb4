/*
 * Hosts an OxyPlot PlotView of the trace and, on itself, the items: a cursor and two markers in
 * analysis mode, or one marker per event in event mode. Setting waveform rebuilds the plot and
 * every item. Before each draw and each touch, the axes' current range is copied into the
 * waveform, and the items use it to map samples to pixels. A gesture goes to the item hit on its
 * down until the up. In analysis mode the two-point results are written at the top right.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;

using OTDR_Data_Transporter.OTDRCore;

namespace OTDR_Data_Transporter.Droid.Activity.WaveformActivity.Display
{
    /// <summary>
    /// Trace area: a plot of the waveform with the cursor, the two markers and the event markers
    /// drawn over it. The waveform's visible window follows the plot's axes.
    /// </summary>
    public class CWaveformView : FrameLayout
    {
        /// <summary>
        /// Selects which items are drawn and can be touched; OTHER shows and accepts none.
        /// </summary>
        public enum DISPLAY_MODE
        {
            ANALYSIS,
            EVENT,
            OTHER,
        }

        private CWaveform m_waveform;
        private DISPLAY_MODE m_displayMode;
        /// <summary>
        /// The item hit by the last down; it keeps getting the gesture's events until an up clears
        /// it.
        /// </summary>
        private CWaveformItem m_touchedItem;
        private Paint m_textPaint;

        public DISPLAY_MODE displayMode
        {
            get { return m_displayMode; }
            set
            {
                m_displayMode = value;
                Invalidate();
            }
        }
        public PlotView plotView { get; private set; }
        public CCursor cursor { get; private set; }
        public CMarker marker1 { get; private set; }
        public CMarker marker2 { get; private set; }
        public List<CEventMarker> eventMarkers { get; private set; }

        public CWaveformView(Context context) : base(context)
        {
            Initialize();
        }

        public CWaveformView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            // This goes through the property, so Invalidate runs here too. eventMarkers starts
            // empty, so SetCurrentEvent works before a waveform is set.
            displayMode = DISPLAY_MODE.OTHER;
            eventMarkers = new List<CEventMarker>();
            m_textPaint = new Paint();
            m_textPaint.Color = Color.Black;
            m_textPaint.TextSize = Context.Resources.DisplayMetrics.Density * 14;
            m_textPaint.AntiAlias = true;
            // A FrameLayout skips OnDraw by default; without this call the items and the analysis
            // text would never be drawn.
            SetWillNotDraw(false);
        }

        /// <summary>
        /// Setting the waveform builds the plot (distance axis first, dB axis second) and the items.
        /// </summary>
        public CWaveform waveform
        {
            get { return m_waveform; }
            set
            {
                m_waveform = value;

                PlotModel model = new PlotModel();
                // With no padding, the distance range ends at the first and last points of the
                // data.
                model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Title = m_waveform.unitOfDistance, MinimumPadding = 0, MaximumPadding = 0 });
                model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Title = "dB" });
                LineSeries series = new LineSeries();
                series.Points.AddRange(m_waveform.waveData);
                model.Series.Add(series);

                // Drops the previous plot, so only one PlotView is a child.
                RemoveAllViews();
                plotView = new PlotView(Context);
                plotView.Model = model;
                AddView(plotView);
                plotView.Invalidate();

                // These are new objects on every set, so OnTapped or OnMoved handlers attached to
                // the old items must be attached again.
                cursor = new CCursor(Context, m_waveform);
                marker1 = new CMarker(Context, m_waveform, "1");
                marker2 = new CMarker(Context, m_waveform, "2");
                // One marker per event, placed at the sample index of that event's M2 marker.
                eventMarkers = m_waveform.eventList.events
                    .Select(item => new CEventMarker(Context, m_waveform, item.eventNo, item.eventMarkers[(int)COTDRConvert.EVENTMARKER_TYPE.M2]))
                    .ToList();
                UpdateVisibleRange();
                Invalidate();
            }
        }

        /// <summary>
        /// Shows the event marker of the given event number as the current one.
        /// </summary>
        public void SetCurrentEvent(string eventNo)
        {
            foreach (CEventMarker eventMarker in eventMarkers)
            {
                // An exact string match; a number that no marker has leaves all of them gray.
                eventMarker.isCurrent = (eventMarker.eventNo == eventNo);
            }
            Invalidate();
        }

        // The items convert between samples and pixels with the window the axes show now.
        private void UpdateVisibleRange()
        {
            // Index 0 is the distance axis and 1 the dB axis because the setter adds them in that
            // order. plotView is null until a waveform is set, which is why the callers check
            // m_waveform first.
            Axis axisX = plotView.Model.Axes[0];
            Axis axisY = plotView.Model.Axes[1];
            m_waveform.distanceStart = axisX.ActualMinimum;
            m_waveform.distanceLen = axisX.ActualMaximum - axisX.ActualMinimum;
            m_waveform.drawDbMax = axisY.ActualMaximum;
            m_waveform.drawDbLen = axisY.ActualMaximum - axisY.ActualMinimum;
        }

        // Cursor and markers belong to the analysis mode, event markers to the event mode.
        private IEnumerable<CWaveformItem> GetItems()
        {
            if (displayMode == DISPLAY_MODE.ANALYSIS)
            {
                // The order matters for touches: FirstOrDefault takes the first hit, so where
                // zones overlap the cursor wins over marker 1, and marker 1 over marker 2.
                return new CWaveformItem[] { cursor, marker1, marker2 };
            }
            if (displayMode == DISPLAY_MODE.EVENT)
            {
                return eventMarkers;
            }
            return new CWaveformItem[0];
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // Before a waveform is set there is no plot and there are no items.
            if (m_waveform == null) return;

            UpdateVisibleRange();
            foreach (CWaveformItem item in GetItems())
            {
                item.DrawItem(canvas, displayMode, Width, Height);
            }

            // 2点間解析の結果
            if (displayMode == DISPLAY_MODE.ANALYSIS && m_waveform.isAnalysisOn)
            {
                string[] results = { m_waveform.analysis1to2Db, m_waveform.analysis1to2Km, m_waveform.analysis1to2Unit };
                for (int i = 0; i < results.Length; i++)
                {
                    // Each line is right-aligned and placed one text size below the last: at
                    // density 2 the baselines are 28, 56 and 84 px.
                    canvas.DrawText(results[i], Width - m_textPaint.MeasureText(results[i]), m_textPaint.TextSize * (i + 1), m_textPaint);
                }
            }
        }

        /// <summary>
        /// A down on an item makes it the touched item; the moves and the up go to it.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Without a waveform the touch gets FrameLayout's default handling.
            if (m_waveform == null) return base.OnTouchEvent(e);

            UpdateVisibleRange();
            if (e.Action == MotionEventActions.Down)
            {
                // The range is refreshed just above, so the hit test uses the axes' present
                // window.
                m_touchedItem = GetItems().FirstOrDefault(item => item.CheckTapPoint(displayMode, e.GetX(), e.GetY(), Width, Height));
                if (m_touchedItem != null)
                {
                    m_touchedItem.isTouched = true;
                    // OnTapped fires once per down on an item, before the item sees the down
                    // itself.
                    m_touchedItem.OnTapped?.Invoke(m_touchedItem);
                }
            }

            if (m_touchedItem != null)
            {
                CWaveformItem item = m_touchedItem;
                item.OnTouchEvent(e, Width, Height);
                if (e.Action != MotionEventActions.Down)
                {
                    // OnMoved fires for every later event of the gesture, the up included, but
                    // never for the down.
                    item.OnMoved?.Invoke(item);
                }
                if (e.Action == MotionEventActions.Up)
                {
                    item.isTouched = false;
                    m_touchedItem = null;
                }
            }
            Invalidate();
            // Consuming the down is what makes Android send the gesture's moves and its up to this
            // view.
            return true;
        }
    }
}
