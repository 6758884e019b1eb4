/*
 * Adapters that bind ListItem records to three row layouts. The file list row shows an icon, name,
 * timestamp and checkbox; the thumbnail row shows an icon, name and checkbox; the storage row
 * shows an icon and name only. Each adapter inflates one view per position the first time that
 * position is requested and keeps it in a dictionary for the adapter's lifetime. It ignores the
 * convertView the list offers, so later calls only rebind data. The checkbox rows use
 * TextCheckbox, which carries the bound ListItem and file name so a click handler can tell which
 * row was toggled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace OTDR_Data_Transporter.Droid
{
    public class FAFileListAdapter : ArrayAdapter<ListItem>
    {
        private readonly LayoutInflater m_layoutInflater;
        private Context m_context;
        /// <summary>
        /// Position-to-view cache. It only grows, so the number of live row views equals the number
        /// of distinct positions ever shown.
        /// </summary>
        private Dictionary<int, View> m_convertViewList;


        public FAFileListAdapter(Context context, int rid, IList<ListItem> list) : base(context, rid, list)
        {
            m_layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            m_context = context;
            m_convertViewList = new Dictionary<int, View>();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ListItem item = GetItem(position);

            View view;
            // Views are kept by position, whatever order the positions are first requested in.
            if (!m_convertViewList.ContainsKey(position))
            {
                view = m_layoutInflater.Inflate(Resource.Layout.FileListElement, null);
                // The item's clickEvent is attached only here, when the view is first inflated;
                // later calls for the same position rebind text and check state but keep this
                // first handler.
                view.FindViewById<TextCheckbox>(Resource.Id.checkbox).Click += item.clickEvent;
                m_convertViewList[position] = view;
            }
            else
            {
                view = m_convertViewList[position];
            }

            view.FindViewById<ImageView>(Resource.Id.iconImageView).SetImageBitmap(item.image);
            view.FindViewById<TextView>(Resource.Id.fileNameTextView).Text = item.filename;
            view.FindViewById<TextView>(Resource.Id.timestampTextView).Text = item.timestamp;

            TextCheckbox checkbox = view.FindViewById<TextCheckbox>(Resource.Id.checkbox);
            // Rebound on every call so the checkbox refers to the item now at this position.
            checkbox.item = item;
            checkbox.text = item.filename;
            // The check state is restored from the item, because the same view object is shown
            // again whenever this position returns.
            checkbox.Checked = item.isChecked;

            return view;
        }
    }

    public class FAThumbnailAdapter : ArrayAdapter<ListItem>
    {
        private readonly LayoutInflater m_layoutInflater;
        private Context m_context;
        private Dictionary<int, View> m_convertViewList;


        public FAThumbnailAdapter(Context context, int rid, IList<ListItem> list) : base(context, rid, list)
        {
            m_layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            m_context = context;
            m_convertViewList = new Dictionary<int, View>();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ListItem item = GetItem(position);

            View view;
            if (!m_convertViewList.ContainsKey(position))
            {
                view = m_layoutInflater.Inflate(Resource.Layout.ThumbnailListElement, null);
                // As in the file list, the click handler is attached once per position, from the
                // item present at first inflation.
                view.FindViewById<TextCheckbox>(Resource.Id.checkbox).Click += item.clickEvent;
                m_convertViewList[position] = view;
            }
            else
            {
                view = m_convertViewList[position];
            }

            view.FindViewById<ImageView>(Resource.Id.iconImageView).SetImageBitmap(item.image);
            view.FindViewById<TextView>(Resource.Id.fileNameTextView).Text = item.filename;

            TextCheckbox checkbox = view.FindViewById<TextCheckbox>(Resource.Id.checkbox);
            checkbox.item = item;
            checkbox.text = item.filename;
            checkbox.Checked = item.isChecked;

            return view;
        }
    }



    /// <summary>
    /// Plain record shared by all three adapters; image and filename are always shown, timestamp
    /// only by the file list, and clickEvent and isChecked only by the two checkbox adapters.
    /// </summary>
    public class ListItem
    {
        public Bitmap image { get; set; }
        public string filename { get; set; }
        public string timestamp { get; set; }
        public EventHandler clickEvent { get; set; }
        public bool isChecked { get; set; }

        /// <summary>
        /// Defaults are no image, empty name and timestamp, and unchecked; clickEvent stays null
        /// until the caller sets it.
        /// </summary>
        public ListItem()
        {
            image = null;
            filename = "";
            timestamp = "";
            isChecked = false;
        }
    }

    public class StorageFileListAdapter : ArrayAdapter<ListItem>
    {
        private readonly LayoutInflater m_layoutInflater;
        private Context m_context;
        private Dictionary<int, View> m_convertViewList;


        public StorageFileListAdapter(Context context, int rid, IList<ListItem> list) : base(context, rid, list)
        {
            m_layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            m_context = context;
            m_convertViewList = new Dictionary<int, View>();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ListItem item = GetItem(position);

            View view;
            if (!m_convertViewList.ContainsKey(position))
            {
                // No click handler is attached here, since the storage row layout is bound without
                // a checkbox.
                view = m_layoutInflater.Inflate(Resource.Layout.StorageFileListElement, null);
                m_convertViewList[position] = view;
            }
            else
            {
                view = m_convertViewList[position];
            }

            view.FindViewById<ImageView>(Resource.Id.iconImageView).SetImageBitmap(item.image);
            view.FindViewById<TextView>(Resource.Id.fileNameTextView).Text = item.filename;

            return view;
        }
    }



    public class TextCheckbox : CheckBox
    {
        /// <summary>
        /// text and item are reassigned by the adapters on every bind, so a click handler can read
        /// them from the sender.
        /// </summary>
        public string text { get; set; }
        public ListItem item { get; set; }

        public TextCheckbox(Context context) : base(context)
        {
        }
        /// <summary>
        /// Android uses this constructor when it inflates the control from a layout file, as the
        /// row layouts do.
        /// </summary>
        public TextCheckbox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
        public TextCheckbox(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }
    }
}
