/*
 * Shows one OTDR trace. It takes the waveform that the previous screen left in CSorFileDataStore,
 * plots it in a CWaveformView and fills an information area below the plot. That area switches
 * between two panels. The analysis panel uses two markers placed at the cursor to give loss,
 * distance and loss per kilometre between them. The current-event panel shows one event, chosen
 * either by tapping an event marker or by returning from EventListActivity. Before the event list
 * opens, the waveform is written back to the same store; the chosen event number comes back
 * through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using OxyPlot;
using OxyPlot.Xamarin.Android;
using OTDR_Data_Transporter.OTDRCore;
using OTDR_Data_Transporter.Droid.Activity.Common;
using OTDR_Data_Transporter.Droid.Activity.WaveformActivity;
using OTDR_Data_Transporter.Droid.Activity.WaveformActivity.Display;
using OTDR_Data_Transporter.Droid.Activity.EventListActivity.Display;
using Android.Support.V7.App;

namespace OTDR_Data_Transporter.Droid
{

    /// <summary>
    /// Rotation and screen size changes do not recreate the activity, so markers, display mode and
    /// m_waveform survive them.
    /// </summary>
    [Activity(Label = "OTDR Data Transporter", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class WaveformActivity : AppCompatActivity
    {
        /// <summary>
        /// Request code that OnActivityResult checks to recognise the return from the event list.
        /// </summary>
        const int EVENTLIST_REQUEST = 1;

        private CWaveform m_waveform;
        private CWaveformView m_waveformView;
        ImageButton m_marker1Button;
        ImageButton m_marker2Button;
        ImageButton m_markerDelButton;
        CCurrentEventView m_currentEventView;


        /// <summary>This Activityが生成された際の処理
        /// 波形表示を行う
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme is set before base.OnCreate so the views inflated afterwards use it.
            SetTheme(Resource.Style.OTDRDataTransporterTheme);
            base.OnCreate(savedInstanceState);

            // Set our view from the "Waveform" layout resource
            SetContentView(Resource.Layout.Waveform);

            m_currentEventView = new CCurrentEventView(this);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // Intentから取得したファイル名を、ヘッダ部分にセットする
            string fileName = Intent.Extras.GetString("fileName");
            FindViewById<TextView>(Resource.Id.fileNameTextView).Text = fileName;

            // 前画面で保存した波形データを受け取る
            m_waveform = CSorFileDataStore.GetWaveform();

            // 波形表示エリアの作成
            m_waveformView = FindViewById<CWaveformView>(Resource.Id.waveformView);
            // The plot model, cursor, markers and event markers are read from the view only after
            // this assignment.
            m_waveformView.waveform = m_waveform;

            PlotView plotView = m_waveformView.plotView;
            // Kept as local axis references for the Visible All button, which resets both.
            var axisX = plotView.Model.Axes[0];
            var axisY = plotView.Model.Axes[1];

            CCursor cursor = m_waveformView.cursor;
            CMarker marker1 = m_waveformView.marker1;
            CMarker marker2 = m_waveformView.marker2;
            List<CEventMarker> eventMarkers = m_waveformView.eventMarkers;

            // Dragging either marker recomputes the two-point analysis from the current indices of
            // both markers, whichever one moved.
            marker1.OnMoved += (CWaveformItem sender) =>
            {
                execute2PointAnalysis(ref m_waveform, marker1.index, marker2.index);
            };

            marker2.OnMoved += (CWaveformItem sender) =>
            {
                execute2PointAnalysis(ref m_waveform, marker1.index, marker2.index);
            };

            // The event marker list is read once here, so only markers present now get a tap
            // handler.
            int eventMarkersCount = eventMarkers.Count;
            for (int i = 0;i < eventMarkersCount;i++)
            {
                CEventMarker eventMarker = eventMarkers[i];
                // The handler receives the tapped marker as sender, shows the first event with the
                // same event number in the current-event panel, and highlights that event in the
                // plot.
                eventMarker.OnTapped += (CWaveformItem sender) =>
                {
                    CEventMarker tappedEventMarker = (CEventMarker)sender;
                    // タップされたイベントマーカーと同じイベント番号を持つイベントをリストから検索
                    var result =
                        from item in m_waveform.eventList.events
                        where item.eventNo == tappedEventMarker.eventNo
                        select item;
                    // 見つけたらイベント番号、結果を表示エリアにセットする
                    CEvent resultEvent = result.First();
                    if (resultEvent != null)
                    {
                        m_currentEventView.SetCurrentEvent(new CEventListItem(this, resultEvent));
                        m_waveformView.SetCurrentEvent(resultEvent.eventNo);
                    }
                };
            }

            // Visible All Buttonのイベント定義
            ImageButton visibleAllButton = FindViewById<ImageButton>(Resource.Id.visibleAllButton);
            visibleAllButton.Click += delegate
            {
                // Reset returns each axis to its unzoomed range, and Invalidate redraws the plot
                // with those ranges.
                axisX.Reset();
                axisY.Reset();
                plotView.Invalidate();
            };

            // Marker1 Buttonのイベント定義
            m_marker1Button = FindViewById<ImageButton>(Resource.Id.marker1Button);
            m_marker1Button.Click += delegate
            {
                // Marker 1 moves to the cursor position and becomes visible; if it does not end up
                // left of marker 2, the analysis rerun clears the results instead.
                marker1.isVisible = true;
                marker1.SetIndex(m_waveformView.cursor.index);
                execute2PointAnalysis(ref m_waveform, marker1.index, marker2.index);
                m_waveformView.Invalidate();
            };

            // Marker2 Buttonのイベント定義
            m_marker2Button = FindViewById<ImageButton>(Resource.Id.marker2Button);
            m_marker2Button.Click += delegate
            {
                marker2.isVisible = true;
                marker2.SetIndex(m_waveformView.cursor.index);
                execute2PointAnalysis(ref m_waveform, marker1.index, marker2.index);
                m_waveformView.Invalidate();
            };

            // Marker Delete Buttonのイベント定義
            m_markerDelButton = FindViewById<ImageButton>(Resource.Id.markerDelButton);
            // Hides the cursor and both markers, moves them to index 0 and turns analysis off; the
            // analysis strings keep their last values, but isAnalysisOn is false.
            m_markerDelButton.Click += delegate
            {
                cursor.isVisible = false;
                cursor.SetIndex(0);

                marker1.isVisible = false;
                marker1.SetIndex(0);

                marker2.isVisible = false;
                marker2.SetIndex(0);

                m_waveform.isAnalysisOn = false;
                m_waveformView.Invalidate();
            };

            // Info Area Change Buttonのイベント定義
            ImageButton analysisButton = FindViewById<ImageButton>(Resource.Id.analysisButton);
            // Toggles the information area between the analysis and current-event panels.
            analysisButton.Click += delegate
            {
                // Analysis表示エリアの場合
                if (m_waveformView.displayMode == CWaveformView.DISPLAY_MODE.ANALYSIS)
                {
                    ChangeInformatinAreaLayout(CWaveformView.DISPLAY_MODE.EVENT);
                }
                // EventList表示エリアの場合
                else if(m_waveformView.displayMode == CWaveformView.DISPLAY_MODE.EVENT)
                {
                    ChangeInformatinAreaLayout(CWaveformView.DISPLAY_MODE.ANALYSIS);
                }
            };


            // Wave解析結果一覧ボタンのイベント定義
            ImageButton eventListButton = FindViewById<ImageButton>(Resource.Id.eventListButton);
            eventListButton.Click += delegate
            {
                var intent = new Intent(this, typeof(EventListActivity));
                intent.PutExtra("fileName", fileName);
                // Writes the current waveform, including its analysis fields, back to the store so
                // that EventListActivity reads this same instance.
                CSorFileDataStore.SetWaveform(m_waveform);
                StartActivityForResult(intent, EVENTLIST_REQUEST);
            };

            // wave解析結果一覧が0件の場合、解析表示と一覧表示ボタンをディセーブルにする。
            if (m_waveform.eventList.events.Count == 0)
            {
                // With no events, neither the toggle nor the event list is available, so the
                // information area stays in analysis mode.
                analysisButton.Enabled = false;
                eventListButton.Enabled = false;
            }

            // デフォルトでは解析表示エリアにする
            ChangeInformatinAreaLayout(CWaveformView.DISPLAY_MODE.ANALYSIS);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // event一覧画面からの戻りの場合
            if (requestCode == EVENTLIST_REQUEST && resultCode == Result.Ok)
            {
                // The event list returns the chosen event number as the string extra
                // "currentEvent", which is compared with eventNo.
                string currentEventNo = data.GetStringExtra("currentEvent");
                
                // The panel is switched first because ChangeInformatinAreaLayout rebuilds the area
                // and re-adds m_currentEventView before it is filled.
                ChangeInformatinAreaLayout(CWaveformView.DISPLAY_MODE.EVENT);
                // 現在イベント(currentEvent)と同じイベント番号を持つイベントをリストから検索
                var result =
                    from item in m_waveform.eventList.events
                    where item.eventNo == currentEventNo
                    select item;
                // 見つけたら現在イベント表示エリアに表示する
                CEvent resultEvent = result.First();
                if (resultEvent != null)
                {
                    m_currentEventView.SetCurrentEvent(new CEventListItem(this, resultEvent));
                    m_waveformView.SetCurrentEvent(resultEvent.eventNo);
                }
            }
        }

        /// <summary>
        /// Reads the data points at the two marker indices: loss is Y1 minus Y2, and distance is X2
        /// minus X1 in km. Example: points (2.0, 10.5) and (2.5, 9.3) give 1.2dB; the distance of
        /// 0.5 is below 1 km, so it shows as 500.0m; and 1.2 / 0.5 gives 2.4dB/km. Equal or
        /// reversed indices clear all three strings and turn the analysis off.
        /// </summary>
        public void execute2PointAnalysis(ref CWaveform waveform, int marker1Index, int marker2Index)
        {
            // marker1 < marker2の順番が正しい場合のみ
            if (marker1Index < marker2Index)
            {
                waveform.isAnalysisOn = true;
                // Both indices must lie within waveData, since they index it directly.
                DataPoint marker1Point = waveform.waveData[marker1Index];
                DataPoint marker2Point = waveform.waveData[marker2Index];

                // 2点間の減衰量
                double analysisDbTemp = marker1Point.Y - marker2Point.Y;
                waveform.analysis1to2Db = analysisDbTemp.ToString("F1") + "dB";

                // 2点間の距離
                double analysisKmTemp = marker2Point.X - marker1Point.X;
                // Distances below 1 km are shown in metres with one decimal, otherwise in km with
                // three decimals, e.g. 1.25 becomes 1.250km.
                if (analysisKmTemp < 1)
                {
                    waveform.analysis1to2Km = (analysisKmTemp * 1000).ToString("F1") + "m";
                }
                else
                {
                    waveform.analysis1to2Km = analysisKmTemp.ToString("F3") + "km";
                }

                // 単位距離あたりの損失を計算してセットする
                waveform.analysis1to2Unit = (analysisDbTemp / analysisKmTemp).ToString("F1") + "dB/km";
            }
            // それ以外
            else
            {
                waveform.isAnalysisOn = false;
                waveform.analysis1to2Db = "";
                waveform.analysis1to2Km = "";
                waveform.analysis1to2Unit = "";
            }
        }

        /// <summary>
        /// Sets the view's displayMode, empties the information area and rebuilds it for the given
        /// mode, so each call replaces the whole panel. In analysis mode the marker buttons are
        /// enabled and the analysis layout is inflated with wavelength, range and pulse width. In
        /// event mode the marker buttons are disabled and m_currentEventView is sized and re-added.
        /// </summary>
        private void ChangeInformatinAreaLayout(CWaveformView.DISPLAY_MODE mode)
        {
            // displayModeの変更
            m_waveformView.displayMode = mode;

            // layout inflaterの取得
            var inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);
            // 表示領域の取得
            LinearLayout informationArea = FindViewById<LinearLayout>(Resource.Id.informationArea);
            // 表示領域の中の親Viewをすべて削除
            informationArea.RemoveAllViews();

            // 表示/非表示ボタンを取得
            ImageButton changeInformationAreaButton = FindViewById<ImageButton>(Resource.Id.analysisButton);

            // Analysis表示エリアの場合
            if (mode == CWaveformView.DISPLAY_MODE.ANALYSIS)
            {
                // ボタンの背景変更
                changeInformationAreaButton.Background = GetDrawable(Resource.Drawable.Information_Button_Analysis);
                // Marker/Analysisボタンの状態変更
                ChangeAnalysisButtonsState(true);

                // 対象のレイアウトファイルを表示する
                inflater.Inflate(Resource.Layout.Waveform_Analysis, informationArea);

                // 波長・距離レンジ・パルス幅のセット
                FindViewById<TextView>(Resource.Id.wavelengthTextView).Text = GetString(Resource.String.analysisPage_wavelength) + m_waveform.wavelength;
                FindViewById<TextView>(Resource.Id.rangeDistanceTextView).Text = GetString(Resource.String.analysisPage_rangeDistance) + m_waveform.rangeDistance;
                FindViewById<TextView>(Resource.Id.pulseWidthTextView).Text = GetString(Resource.String.analysisPage_pulseWidth) + m_waveform.pulseWidth;
            }
            // EventList表示エリアの場合
            else if(mode == CWaveformView.DISPLAY_MODE.EVENT){
                // ボタンの背景変更
                changeInformationAreaButton.Background = GetDrawable(Resource.Drawable.Information_Button_EventList);
                // Marker/Analysisボタンの状態変更
                ChangeAnalysisButtonsState(false);

                DisplayMetrics metrics = Resources.DisplayMetrics;
                // The cast applies to Density before the multiplication, so a density of 2.625
                // gives 2 * 8 = 16 px, not 21.
                int margin = (int)metrics.Density * 8;
                int intWidtParam = metrics.WidthPixels;
                int intHeightParam = metrics.HeightPixels;
                int intImgButtonWidth = changeInformationAreaButton.Width;
                int intWorkInformationWidth;

                // If the shorter screen side is at least 1600 px, that side is used; otherwise the
                // longer side is used, minus the toggle button width. Example: a 1080 x 1920
                // portrait screen with a 120 px button at density 3 uses 1920 - 120 = 1800, margin
                // 24, so box width is (1800 - 24) / 8 = 222.
                if (intWidtParam < intHeightParam)
                {
                    if (intWidtParam >= 1600)
                    {
                        intWorkInformationWidth = intWidtParam - intImgButtonWidth;
                    }
                    else
                    {
                        intWorkInformationWidth = intHeightParam - intImgButtonWidth;
                    }
                }
                else
                {
                    if (intHeightParam >= 1600)
                    {
                        intWorkInformationWidth = intHeightParam - intImgButtonWidth;
                    }
                    else
                    {
                        intWorkInformationWidth = intWidtParam - intImgButtonWidth;
                    }
                }

                // 8要素で計算
                int applyBoxWidth = (intWorkInformationWidth - margin) / 8;


                // Font size and per-box width are set before the panel is added, so it lays out
                // its eight boxes with the computed width.
                m_currentEventView.SetFontSize(12);
                m_currentEventView.SetBoxWidth(applyBoxWidth);
                informationArea.AddView(m_currentEventView);
            }
        }


        /// <summary>
        /// The marker buttons are enabled only in analysis mode, since markers feed only that
        /// panel.
        /// </summary>
        private void ChangeAnalysisButtonsState(bool enable)
        {
            m_marker1Button.Enabled = enable;
            m_marker2Button.Enabled = enable;
            m_markerDelButton.Enabled = enable;
        }


        /// <summary>
        /// Every menu selection closes the activity, which covers the Up button enabled in
        /// OnCreate.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Finish();
            return base.OnOptionsItemSelected(item);
        }
    }
}
