/*
 * Builds two modal dialogs from inflated layouts: a busy dialog that shows only a message, and a
 * progress dialog that shows a file name, a bar, a percentage and a done/total count. Each
 * constructor inflates its layout, keeps the widgets it will update later, and makes the dialog
 * non-cancelable so the back key and outside taps don't close it. It then creates the AlertDialog
 * once, and Show and Dismiss reuse that same instance. For the progress dialog, callers set the
 * range with SetProgressCount before stepping it with AddProgressCount, because the percentage
 * divides by the stored maximum.
 */
using System;

using Android.App;    // AlertDialog
using Android.Views; // LayoutInflater
using Android.Widget;
using Android.Content; // Content
using Android.Graphics;

namespace OTDR_Data_Transporter.Droid.Activity.Common
{
    class CProcessingDialog
    {
        private AlertDialog m_dialog;
        private TextView m_message;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">Activity</param>
        public CProcessingDialog(Context context)
        {
            AlertDialog.Builder dialog = new AlertDialog.Builder(context);
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View view = inflater.Inflate(Resource.Layout.dialog_processing, null);
            // Kept so SetMessage can change the text later, including while the dialog is already
            // showing.
            m_message = view.FindViewById<TextView>(Resource.Id.dialog_processing_message);

            dialog.SetView(view);
            dialog.SetCancelable(false);

            m_dialog = dialog.Create();
        }

        /// <summary>
        /// メッセージの設定
        /// </summary>
        /// <param name="message">メッセージ</param>
        public void SetMessage(string message)
        {
            m_message.Text = message;
        }

        /// <summary>
        /// ダイアログの表示
        /// </summary>
        public void Show()
        {
            m_dialog.Show();
        }

        /// <summary>
        /// ダイアログを消去
        /// </summary>
        public void Dismiss()
        {
            m_dialog.Dismiss();
        }

    }

    public class CProgressDialog
    {
        private AlertDialog m_dialog;
        private ProgressBar m_progressBar;
        private TextView m_processingFile;
        private TextView m_percentage;
        private TextView m_progressCount;
        private int m_countMax;
        public int count { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">Activity</param>
        public CProgressDialog(Context context)
        {
            AlertDialog.Builder dialog = new AlertDialog.Builder(context);
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View view = inflater.Inflate(Resource.Layout.dialog_progress, null);

            m_processingFile = view.FindViewById<TextView>(Resource.Id.progress_dialog_processing_file);
            m_progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_dialog_progress_bar);
            // The bar works in whole percent, so UpDateText gives it a value from 0 to 100 rather
            // than the raw count.
            m_progressBar.Max = 100;
            m_percentage = view.FindViewById<TextView>(Resource.Id.progress_dialog_percent);
            m_progressCount = view.FindViewById<TextView>(Resource.Id.progress_dialog_count);

            dialog.SetView(view);
            dialog.SetCancelable(false);

            m_dialog = dialog.Create();

            // Both counts start at zero until SetProgressCount sets the range.
            m_countMax = 0;
            count = 0;
        }

        public void SetFileName(string fileName)
        {
            m_processingFile.Text = fileName;
        }
        public void AddProgressCount()
        {
            // Steps by one with no check against the maximum, and the bar and labels are refreshed
            // on every call.
            count++;
            UpDateText();
        }

        public void SetProgressCount(int countStart, int countMax)
        {
            m_countMax = countMax;
            count = countStart;

            UpDateText();
        }

        private void UpDateText()
        {
            // Example: count 3 of 8 gives 3.0 / 8 * 100 = 37.5, and the cast truncates it to 37,
            // so the bar shows 37, the label "37%" and the counter "3/8".
            int progress = (int)((double)count / m_countMax * 100);
            m_progressBar.Progress = progress;
            m_percentage.Text = progress.ToString() + "%";
            m_progressCount.Text = count.ToString() + "/" + m_countMax.ToString();
        }

        /// <summary>
        /// ダイアログの表示
        /// </summary>
        public void Show()
        {
            m_dialog.Show();
        }

        /// <summary>
        /// ダイアログを消去
        /// </summary>
        public void Dismiss()
        {
            m_dialog.Dismiss();
        }

    }
}
