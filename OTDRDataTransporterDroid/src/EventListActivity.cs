/*
 * Shows the measurement settings, summary values and event table of the waveform held in
 * CSorFileDataStore, and lets the user choose the current event. OnCreate fills labeled text views
 * from the waveform, computes one column width shared by the header and the rows, and binds a
 * CEventListAdapter over the waveform's events. Tapping a new event changes
 * eventList.currentEventNo in the shared waveform. Tapping the current event again, or any action
 * bar item, returns that number to the caller as the "currentEvent" result.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;

using OTDR_Data_Transporter.OTDRCore;
using OTDR_Data_Transporter.Droid.Activity.Common;
using OTDR_Data_Transporter.Droid.Activity.EventListActivity.Display;

namespace OTDR_Data_Transporter.Droid
{
    [Activity(Label = "OTDR Data Transporter")]
    class EventListActivity : AppCompatActivity
    {
        //イベントリストアダプタクラスの作成
        CEventListAdapter m_adapter = null;

        /// <summary>
        /// Read from CSorFileDataStore rather than from the intent, so a waveform must be stored
        /// there before this activity starts.
        /// </summary>
        CWaveform m_waveform = null;

        /// <summary>
        /// 表示テーマはMain with noTitleBar
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            //テーマを読み込む
            SetTheme(Resource.Style.Theme_PocketOTDR_NoTitleBar);
            //タイトルのない状態でビューを表示する
            base.OnCreate(savedInstanceState);

            // ビューを表示する
            SetContentView(Resource.Layout.EventListActivity);

            //アクションバーのホームボタンを有効にする
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            m_waveform = CSorFileDataStore.GetWaveform();

            var fileName = FindViewById<TextView>(Resource.Id.textView2);
            // The file name comes from the "fileName" intent extra, so Intent.Extras must be
            // present.
            fileName.Text = this.GetString(Resource.String.file_name) + " ： " + Intent.Extras.GetString("fileName");

            var wavelength = FindViewById<TextView>(Resource.Id.textView4);
            wavelength.Text = " : " + m_waveform.wavelength + "          ";

            var rangeDistance = FindViewById<TextView>(Resource.Id.textView6);
            rangeDistance.Text = " : " + m_waveform.rangeDistance;

            var pulseWidth = FindViewById<TextView>(Resource.Id.textView8);
            pulseWidth.Text = " : " + m_waveform.pulseWidth;

            var attenuation = FindViewById<TextView>(Resource.Id.textView10);
            attenuation.Text = " : " + m_waveform.attenuation;

            var averageNum = FindViewById<TextView>(Resource.Id.textView12);
            averageNum.Text = " : " + m_waveform.averageNum;

            var ior = FindViewById<TextView>(Resource.Id.textView13);
            ior.Text = " : " + m_waveform.ior;

            var backScatterLevel = FindViewById<TextView>(Resource.Id.textView5);
            backScatterLevel.Text = " : " + m_waveform.backScatterLevel + "        ";

            var spliceLoss = FindViewById<TextView>(Resource.Id.textView7);
            spliceLoss.Text = " : " + m_waveform.spliceLoss;

            var returnLoss = FindViewById<TextView>(Resource.Id.textView9);
            returnLoss.Text = " : " + m_waveform.returnLoss;

            var endOfFiber = FindViewById<TextView>(Resource.Id.textView11);
            endOfFiber.Text = " : " + m_waveform.endOfFiber;

            var totalRL = FindViewById<TextView>(Resource.Id.textView14);
            totalRL.Text = " : " + m_waveform.totalRL;

            var totalLoss = FindViewById<TextView>(Resource.Id.textView15);
            totalLoss.Text = " : " + m_waveform.totalLoss;

            var totalDistance = FindViewById<TextView>(Resource.Id.textView16);
            totalDistance.Text = " : " + m_waveform.totalDistance;



            var header = FindViewById<CHeaderView>(Resource.Id.headerView);
            //縦横それぞれで分岐して、ヘッダーエリアとリストアイテムの横幅を計算する
            var windowSize = this.Resources.DisplayMetrics;

            int width;
            // 4 dp in pixels: density 2.625 gives 10 px.
            int tblMargin = (int)(windowSize.Density * 4);                // リストビュー全体のマージン

            // The width uses one side of the screen so the result does not change on rotation.
            // When the short side is below 1600 pixels the long side is used; otherwise the short
            // side is used. For example, 1080 by 2340 at density 2.625 gives a 10-pixel margin and
            // a width of 2340 - 10 = 2330 in either orientation.
            int vWidth = windowSize.WidthPixels;
            int vHeight = windowSize.HeightPixels;
            if (vWidth < vHeight)
            {
                //縦画面の場合
                if (vWidth >= 1600)
                {
                    width = vWidth - tblMargin;
                }
                else
                {
                    width = vHeight - tblMargin;
                }
            }
            else
            {
                //横画面の場合
                if (vHeight >= 1600)
                {
                    width = vHeight - tblMargin;
                }
                else
                {
                    width = vWidth - tblMargin;
                }
            }

            // The margin is taken off again and the rest is split into eight boxes: (2330 - 10) /
            // 8 = 290 pixels in the example above.
            int boxWidth = (width - tblMargin) / 8;

            header.fontSize = 14;
            header.boxWidth = boxWidth;


            //イベントリストをアダプタにセットする
            ListView listView = FindViewById<ListView>(Resource.Id.eventListView);
            // The handler indexes events by row position, which matches because items is built
            // from the same events in the same order.
            listView.ItemClick += (sender, e) =>
            {
                CEvent event_ = m_waveform.eventList.events[e.Position];
                // A second tap on the event that is already current ends the activity and reports
                // that event back.
                if (event_.eventNo == m_waveform.eventList.currentEventNo)
                {
                    CloseActivity();
                }
                else
                {
                    // Rows whose event number is "R" never become the current event.
                    if (event_.eventNo != "R")
                    {
                        m_waveform.eventList.currentEventNo = event_.eventNo;
                        // NotifyDataSetChanged redraws the rows after currentEventNo changes in
                        // the shared event list; m_adapter is set later in OnCreate, but before
                        // any tap can arrive.
                        m_adapter.NotifyDataSetChanged();
                    }
                }
            };

            // リストアイテムを作る
            List<CEventListItem> items = new List<CEventListItem>();
            foreach (var event_ in m_waveform.eventList.events)
            {
                items.Add(new CEventListItem(this, event_));
            }


            m_adapter = new CEventListAdapter(this, 0, m_waveform.eventList, items);
            m_adapter.fontSize = 14;
            m_adapter.boxWidth = boxWidth;
            listView.Adapter = m_adapter;
        }

        /// <summary>
        /// Every action bar item, including the home button, closes the activity with the current
        /// event as the result.
        /// </summary>
        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            CloseActivity();
            return base.OnOptionsItemSelected(item);
        }

        private void CloseActivity()
        {
            var resultIntent = new Intent(this, typeof(WaveformActivity));
            // currentEventNo may be unchanged from when the activity opened, in which case the
            // caller gets the same event back.
            resultIntent.PutExtra("currentEvent", m_waveform.eventList.currentEventNo);

            // Set intent for calling activity
            SetResult(Result.Ok, resultIntent);
            Finish();
        }
    }
}
