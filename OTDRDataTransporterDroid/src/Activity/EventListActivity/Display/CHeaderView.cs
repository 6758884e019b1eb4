/*
 * Builds the column header row for the event list: eight centered text cells in a horizontal
 * LinearLayout, one for each event column. Each cell takes its caption from a string resource and
 * uses the background drawable that the row cells also use. The fontSize and boxWidth setters push
 * one value into all eight cells at once, which lets a parent keep the header in step with the
 * rows it labels. All four constructors share the same setup.
 */
using System;
using System.Text;

using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace OTDR_Data_Transporter.Droid.Activity.EventListActivity.Display
{
    class CHeaderView : LinearLayout
    {
        private const int HEADER_NUM = 8;

        //----------------------------------------------------------------------
        // メンバ変数
        //----------------------------------------------------------------------

        /** イベント番号. */
        private TextView eventNo { get; set; }
        /** 距離. */
        private TextView distance { get; set; }
        /** 接続損失. */
        private TextView spliceLoss { get; set; }
        /** 反射減衰量. */
        private TextView returnLoss { get; set; }
        /** 積算損失. */
        private TextView cumulateLoss { get; set; }
        /** [dB/km]. */
        private TextView dbPerKm { get; set; }
        /** イベントタイプ. */
        private TextView eventType { get; set; }
        /** 区間 IOR. */
        private TextView sectionIOR { get; set; }
        private ListView listView { get; set; }

        /// <summary>
        /// Backing values for the public properties. The setters below also push each value into
        /// the cells, so assigning the property is what restyles the header.
        /// </summary>
        private int m_fontSize;
        private int m_boxWidth;
        
        /** フォントサイズ. */
        public int fontSize
        {
            get
            {
                return m_fontSize;
            }
            // TextSize takes scaled pixels, so a value of 14 gives 14 sp in every header cell.
            set
            {
                m_fontSize = value;
                eventNo.TextSize = value;
                distance.TextSize = value;
                spliceLoss.TextSize = value;
                returnLoss.TextSize = value;
                cumulateLoss.TextSize = value;
                dbPerKm.TextSize = value;
                eventType.TextSize = value;
                sectionIOR.TextSize = value;
            }
        }
        
        /** ボックス幅. */
        public int boxWidth
        {
            get
            {
                return m_boxWidth;
            }
            // SetWidth fixes each cell to exactly that many pixels, so every header cell gets the
            // same width; with a value of 120 the eight cells span 960 pixels.
            set
            {
                m_boxWidth = value;
                eventNo.SetWidth(value);
                distance.SetWidth(value);
                spliceLoss.SetWidth(value);
                returnLoss.SetWidth(value);
                cumulateLoss.SetWidth(value);
                dbPerKm.SetWidth(value);
                eventType.SetWidth(value);
                sectionIOR.SetWidth(value);
            }
        }

        //----------------------------------------------------------------------
        // 継承関数
        //----------------------------------------------------------------------

        public CHeaderView(Context context)
            :base(context)
        {
            Constractor(context);
        }

        public CHeaderView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Constractor(context);
        }

        public CHeaderView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Constractor(context);
        }

        public CHeaderView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Constractor(context);
        }

        //----------------------------------------------------------------------
        // 内部関数
        //----------------------------------------------------------------------

        private void Constractor(Context context)
        {

            // Horizontal, so the cells sit left to right as columns.
            Orientation = Android.Widget.Orientation.Horizontal;
            
            // 見出し
            eventNo = new TextView(context);
            distance = new TextView(context);
            spliceLoss = new TextView(context);
            returnLoss = new TextView(context);
            cumulateLoss = new TextView(context);
            dbPerKm = new TextView(context);
            eventType = new TextView(context);
            sectionIOR = new TextView(context);

            // リスト
            listView = new ListView(context);

            // Captions come from string resources, so they follow whichever resource set the app
            // has loaded.
            eventNo.Text = context.GetString(Resource.String.text_view_event_no);
            distance.Text = context.GetString(Resource.String.text_view_distance);
            spliceLoss.Text = context.GetString(Resource.String.text_view_splice_loss);
            returnLoss.Text = context.GetString(Resource.String.text_view_return_loss);
            cumulateLoss.Text = context.GetString(Resource.String.text_view_cumulate_loss);
            dbPerKm.Text = context.GetString(Resource.String.text_view_db_per_km);
            eventType.Text = context.GetString(Resource.String.text_view_event_type);
            sectionIOR.Text = context.GetString(Resource.String.text_view_section_ior);

            // GetDrawable is called once per cell, so each cell gets its own Drawable object
            // rather than one shared instance.
            eventNo.Background = context.GetDrawable(Resource.Drawable.background);
            distance.Background = context.GetDrawable(Resource.Drawable.background);
            spliceLoss.Background = context.GetDrawable(Resource.Drawable.background);
            returnLoss.Background = context.GetDrawable(Resource.Drawable.background);
            cumulateLoss.Background = context.GetDrawable(Resource.Drawable.background);
            dbPerKm.Background = context.GetDrawable(Resource.Drawable.background);
            eventType.Background = context.GetDrawable(Resource.Drawable.background);
            sectionIOR.Background = context.GetDrawable(Resource.Drawable.background);

            // One LayoutParams object is shared by all eight cells. Width wraps content until
            // boxWidth fixes it, and height matches the row, so cells with different captions stay
            // the same height.
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.MatchParent);

            // Layout gravity centers each cell within the row, while the Gravity lines below
            // center the caption text inside each cell.
            lp.Gravity = GravityFlags.Center;

            eventNo.LayoutParameters = lp;
            distance.LayoutParameters = lp;
            spliceLoss.LayoutParameters = lp;
            returnLoss.LayoutParameters = lp;
            cumulateLoss.LayoutParameters = lp;
            dbPerKm.LayoutParameters = lp;
            eventType.LayoutParameters = lp;
            sectionIOR.LayoutParameters = lp;

            eventNo.Gravity = GravityFlags.Center;
            distance.Gravity = GravityFlags.Center;
            spliceLoss.Gravity = GravityFlags.Center;
            returnLoss.Gravity = GravityFlags.Center;
            cumulateLoss.Gravity = GravityFlags.Center;
            dbPerKm.Gravity = GravityFlags.Center;
            eventType.Gravity = GravityFlags.Center;
            sectionIOR.Gravity = GravityFlags.Center;

            // The order the cells are added here is their left-to-right column order, so it must
            // match the order of the cells in an event row for the columns to line up.
            AddView(eventNo);
            AddView(distance);
            AddView(spliceLoss);
            AddView(returnLoss);
            AddView(cumulateLoss);
            AddView(dbPerKm);
            AddView(eventType);
            AddView(sectionIOR);
        }
    }
}
