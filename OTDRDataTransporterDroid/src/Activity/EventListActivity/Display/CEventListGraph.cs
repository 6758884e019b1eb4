/*
 * Turns event records into display rows for the event list. CEventListItem formats each event's
 * numbers as fixed-decimal strings, replaces zero or out-of-range values with "----", and picks an
 * icon bitmap by event type. CEventListAdapter binds those items to rows inflated from the item
 * layout, highlights the row whose event number matches the list's current event, and applies
 * fontSize and boxWidth to every cell. GetView reads fontSize and boxWidth on every call, so they
 * should be set on the adapter before rows are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using OTDR_Data_Transporter.OTDRCore;
using OTDR_Data_Transporter.Droid.Activity.EventListActivity;

namespace OTDR_Data_Transporter.Droid.Activity.EventListActivity.Display
{
    class CEventListAdapter : ArrayAdapter<CEventListItem>
    {
        //----------------------------------------------------------------------
        // メンバ変数
        //----------------------------------------------------------------------

        private readonly LayoutInflater m_layoutInflater;
        
        /** コンテキスト. */
        private Context m_context;

        /// <summary>
        /// Read on every GetView call to decide which row to highlight, so a change to its
        /// currentEventNo shows once the list redraws.
        /// </summary>
        private CEventList m_eventList;

        /// <summary>
        /// Holds one row view per position: the view is created the first time that position is
        /// requested and reused afterwards, and the list's own convertView is never used. The
        /// dictionary grows up to the item count and this class never clears it.
        /// </summary>
        private Dictionary<int, View> m_convertViewList;

        /** フォントサイズ. */
        public int fontSize
        {
            get;
            set;
        }
        /** ボックス幅. */
        public int boxWidth
        {
            get;
            set;
        }

        public CEventListAdapter(Context context, int rid, CEventList eventList, List<CEventListItem> item)
            : base(context, rid, item)
        {
            m_layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            m_context = context;
            m_eventList = eventList;
            m_convertViewList = new Dictionary<int, View>();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            CEventListItem item = GetItem(position);

            View v;

            // Rows are kept by position, whatever order the positions first arrive in.
            if(!m_convertViewList.ContainsKey(position))
            {
                v = m_layoutInflater.Inflate(Resource.Layout.event_listview_item, null);
                m_convertViewList[position] = v;
            }
            else
            {
                v = m_convertViewList[position];
            }

            // Compares the event numbers as strings. Every other row is set back to transparent,
            // so a cached view that was highlighted before loses its color.
            if(item.eventNo == m_eventList.currentEventNo)
            {
                v.SetBackgroundColor(Color.LightBlue);
            }
            else
            {
                v.SetBackgroundColor(Color.Transparent);
            }
            
            // イベント番号
            TextView eventNo = v.FindViewById<TextView>(Resource.Id.event_listview_item_event_no);
            eventNo.Text = item.eventNo;
            // 距離
            TextView distance = v.FindViewById<TextView>(Resource.Id.event_listview_item_distance);
            // The row whose event number is "R" always shows a distance of 0.000, whatever
            // distance it has stored.
            if(item.eventNo == "R")
            {
                distance.Text = "0.000";
            }
            else
            {
                distance.Text = item.distance;
            }
            // 接続損失
            TextView spliceLoss = v.FindViewById<TextView>(Resource.Id.event_listview_item_splice_loss);
            spliceLoss.Text = item.spliceLoss;
            // 反射減衰量
            TextView returnLoss = v.FindViewById<TextView>(Resource.Id.event_listview_item_return_loss);
            returnLoss.Text = item.returnLoss;
            // 積算損失
            TextView cumlativeLoss = v.FindViewById<TextView>(Resource.Id.event_listview_item_cumulate_loss);
            cumlativeLoss.Text = item.cumLoss;
            // [dB/km]
            TextView unitLoss = v.FindViewById<TextView>(Resource.Id.event_listview_item_unit_loss);
            unitLoss.Text = item.unitLoss;
            // イベントタイプ
            ImageView eventType = v.FindViewById<ImageView>(Resource.Id.event_listview_item_event_type);
            eventType.SetImageBitmap(item.eventType);
            // 区間 IOR
            TextView sectionIOR = v.FindViewById<TextView>(Resource.Id.event_listview_item_ior);
            sectionIOR.Text = item.sectionIOR;

            // Font size and width are applied again on every call, so cached rows pick up changes
            // to fontSize and boxWidth when they are redrawn.
            eventNo.TextSize = fontSize;
            distance.TextSize = fontSize;
            spliceLoss.TextSize = fontSize;
            returnLoss.TextSize = fontSize;
            cumlativeLoss.TextSize = fontSize;
            unitLoss.TextSize = fontSize;
            sectionIOR.TextSize = fontSize;

            eventNo.SetWidth(boxWidth);
            distance.SetWidth(boxWidth);
            spliceLoss.SetWidth(boxWidth);
            returnLoss.SetWidth(boxWidth);
            cumlativeLoss.SetWidth(boxWidth);
            unitLoss.SetWidth(boxWidth);
            // The icon cell is an ImageView, so its width goes through its LayoutParams.
            eventType.LayoutParameters.Width = boxWidth;
            eventType.SetBackgroundResource(Resource.Drawable.background);
            sectionIOR.SetWidth(boxWidth);
            return v;
        }
    }

    class CEventListItem
    {
        public string eventNo { get; set; }
        public string distance { get; set; }
        public string spliceLoss { get; set; }
        public string returnLoss { get; set; }
        public string cumLoss { get; set; }
        public string unitLoss { get; set; }
        public Bitmap eventType { get; set; }
        public string sectionIOR { get; set; }

        public CEventListItem(Context context, CEvent item)
        {
            eventNo = item.eventNo;
            // F3 keeps three decimals; for example, a distance of 1.23456 becomes "1.235".
            distance = item.distance.ToString("F3");
            string spliceLoss = item.spliceLoss.ToString("F3");
            // A value that rounds to zero at three decimals, such as 0.0004 giving "0.000", is
            // shown as "----"; return loss follows the same rule below.
            if (spliceLoss == "0.000")
            {
                spliceLoss = "----";
            }
            this.spliceLoss = spliceLoss;
            string returnLoss = item.returnLoss.ToString("F3");
            if (returnLoss == "0.000")
            {
                returnLoss = "----";
            }
            this.returnLoss = returnLoss;
            cumLoss = item.cumulateLoss.ToString("F3");
            double _unitLoss = item.unitLoss;
            string unitLoss;
            // The range is open at both ends: 99.9 becomes "99.900", while 100.0, -100.0 and
            // anything beyond them show "----".
            if (-100.0 < _unitLoss && _unitLoss < 100.0)
            {
                unitLoss = _unitLoss.ToString("F3");
            }
            else
            {
                unitLoss = "----";
            }
            this.unitLoss = unitLoss;
            eventType = GetBitmap(context, item.eventType);
            // Five decimals, so 1.4682 becomes "1.46820".
            sectionIOR = item.sectionIOR.ToString("F5");
        }

        /// <summary>
        /// Maps the event type string to a drawable; any other value, including null, falls through
        /// to the none icon. Each call decodes a new Bitmap from the resources.
        /// </summary>
        private Bitmap GetBitmap(Context context, string eventType)
        {
            if (eventType == "SPLICE_LOSS_PLUS")
            {
                return BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.event_type_splice_plus);
            }
            else if (eventType == "SPLICE_LOSS_MINUS")
            {
                return BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.event_type_splice_minus);
            }
            else if (eventType == "REFLECTANCE")
            {
                return BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.event_type_reflected);
            }
            else if (eventType == "SPLITTER")
            {
                return BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.event_type_splitter);
            }
            else
            {
                return BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.event_type_none);
            }
        }
    }

}
