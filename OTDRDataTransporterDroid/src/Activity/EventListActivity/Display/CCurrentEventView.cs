/*
 * Shows the currently selected event as a fixed block: a horizontally scrollable view holding a
 * vertical stack of a column header row and one event row. The event row is inflated from the same
 * item layout the list adapter uses, so the same column widths and font sizes can be applied to
 * both and their columns line up. Callers size it with SetFontSize and SetBoxWidth, then fill it
 * with SetCurrentEvent. All four constructors run the same setup, so it works whether it is
 * created in code or from layout XML.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Android.Util;
using OTDR_Data_Transporter.Droid.Activity.EventListActivity.Display;

namespace OTDR_Data_Transporter.Droid.Activity.EventListActivity.Display
{
    class CCurrentEventView : HorizontalScrollView
    {
        //----------------------------------------------------------------------
        // メンバ変数
        //----------------------------------------------------------------------

        private CHeaderView m_headerView;

        /** イベント番号. */
        private TextView    m_eventNo;
        /** 距離. */
        private TextView    m_distance;
        /** 接続損失. */
        private TextView    m_spliceLoss;
        /** 反射減衰量. */
        private TextView    m_returnLoss;
        /** 積算損失. */
        private TextView    m_cumulateLoss;
        /** [dB/km]. */
        private TextView    m_unitLoss;
        /** イベントタイプ. */
        private ImageView       m_eventType;
        /** 区間 IOR. */
        private TextView    m_sectionIOR;

        /** フォントサイズ. */
        public int fontSize
        {
            get;
            private set;
        }
        /** ボックス幅. */
        public int boxWidth
        {
            get;
            private set;
        }

        //----------------------------------------------------------------------
        // 継承関数
        //----------------------------------------------------------------------

        public CCurrentEventView(Context context)
        : base(context)
        {
            Constractor(context);
        }

        public CCurrentEventView(Context context, IAttributeSet attrs)
        : base(context, attrs)
        {
            Constractor(context);
        }

        public CCurrentEventView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Constractor(context);
        }

        public CCurrentEventView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Constractor(context);
        }

        //----------------------------------------------------------------------
        // 内部関数
        //----------------------------------------------------------------------

        private void Constractor(Context context)
        {
            // fontSize and boxWidth start at 0 and are not written by SetFontSize or SetBoxWidth,
            // which pass their argument straight to the child views.
            fontSize = 0;
            boxWidth = 0;

            FrameLayout.LayoutParams lp = new FrameLayout.LayoutParams(
                FrameLayout.LayoutParams.WrapContent,
                FrameLayout.LayoutParams.WrapContent);

            // Wraps content in both directions, so the scroll view takes the natural size of the
            // header plus the row.
            this.LayoutParameters = lp;

            LinearLayout layout = new LinearLayout(context);
            layout.Orientation = Android.Widget.Orientation.Vertical;

            LinearLayout.LayoutParams layoutLp = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);

            layout.LayoutParameters = layoutLp;

            m_headerView = new CHeaderView(context);

            LinearLayout.LayoutParams headerViewLp = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);

            m_headerView.LayoutParameters = headerViewLp;

            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Inflated with no parent, so the root element's XML layout attributes are not
            // applied; its LayoutParams are set explicitly on the next line.
            View vw = inflater.Inflate(Resource.Layout.event_listview_item, null);

            // The same LayoutParams object is given to both the header and the row; both wrap
            // content, so each still takes its own natural size.
            vw.LayoutParameters = headerViewLp;

            // These are the same view IDs the adapter looks up for each list row, which keeps this
            // row's cells matching the list's cells.
            m_eventNo = vw.FindViewById<TextView>(Resource.Id.event_listview_item_event_no);
            m_distance = vw.FindViewById<TextView>(Resource.Id.event_listview_item_distance);
            m_spliceLoss = vw.FindViewById<TextView>(Resource.Id.event_listview_item_splice_loss);
            m_returnLoss = vw.FindViewById<TextView>(Resource.Id.event_listview_item_return_loss);
            m_cumulateLoss = vw.FindViewById<TextView>(Resource.Id.event_listview_item_cumulate_loss);
            m_unitLoss = vw.FindViewById<TextView>(Resource.Id.event_listview_item_unit_loss);
            m_eventType = vw.FindViewById<ImageView>(Resource.Id.event_listview_item_event_type);
            m_sectionIOR = vw.FindViewById<TextView>(Resource.Id.event_listview_item_ior);

            layout.AddView(m_headerView);
            layout.AddView(vw);

            // A HorizontalScrollView takes a single direct child, so the header and the row are
            // first wrapped in one LinearLayout.
            AddView(layout);
        }

        public void SetFontSize(int fontSize)
        {
            // The header's setter applies the size to all of its labels, so header and row text
            // scale together.
            m_headerView.fontSize = fontSize;
            m_eventNo.TextSize = fontSize;
            m_distance.TextSize = fontSize;
            m_spliceLoss.TextSize = fontSize;
            m_returnLoss.TextSize = fontSize;
            m_cumulateLoss.TextSize = fontSize;
            m_unitLoss.TextSize = fontSize;
            m_sectionIOR.TextSize = fontSize;
        }

        public void SetBoxWidth(int boxWidth)
        {
            m_headerView.boxWidth = boxWidth;
            m_eventNo.SetWidth(boxWidth);
            m_distance.SetWidth(boxWidth);
            m_spliceLoss.SetWidth(boxWidth);
            m_returnLoss.SetWidth(boxWidth);
            m_cumulateLoss.SetWidth(boxWidth);
            m_unitLoss.SetWidth(boxWidth);
            // The event type cell is an ImageView, so its width is set through its LayoutParams
            // rather than SetWidth; the background is set here the same way the adapter sets it on
            // each list row.
            m_eventType.LayoutParameters.Width = boxWidth;
            m_eventType.SetBackgroundResource(Resource.Drawable.background);
            m_sectionIOR.SetWidth(boxWidth);
        }

        public void SetCurrentEvent(CEventListItem item)
        {
            // Copies the item's preformatted strings and icon as they are; unlike the adapter's
            // rows, an eventNo of "R" keeps its stored distance here instead of showing 0.000.
            m_eventNo.Text = item.eventNo;
            m_distance.Text = item.distance;
            m_spliceLoss.Text = item.spliceLoss;
            m_returnLoss.Text = item.returnLoss;
            m_cumulateLoss.Text = item.cumLoss;
            m_unitLoss.Text = item.unitLoss;
            m_eventType.SetImageBitmap(item.eventType);
            m_sectionIOR.Text = item.sectionIOR;
        }
    }
}
