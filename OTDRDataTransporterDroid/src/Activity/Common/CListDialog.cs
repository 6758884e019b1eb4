/*
 * Thin wrapper that keeps the Context it was built with and forwards title, show and dismiss calls
 * to the single AlertDialog held in m_dialog, so every method acts on that same dialog instance.
 */
using System;

using Android.App;     // AlertDialog
using Android.Views;  // LayoutInflater
using Android.Widget; // ListView
using Android.Content; // Content

namespace OTDR_Data_Transporter.Droid.Activity.Common
{
    class CListDialog
    {
        private Context m_context;
        private AlertDialog m_dialog;

        /// <summary>
        /// Callers can read the list view but only this class can assign it.
        /// </summary>
        public ListView listView
        {
            get;
            private set;
        }

        public CListDialog(Context context)
        {
            m_context = context;
        }

        public void SetTitle(String title)
        {
            m_dialog.SetTitle(title);
        }

        public void Show()
        {
            m_dialog.Show();
        }

        public void Dismiss()
        {
            m_dialog.Dismiss();
        }


    }
}
