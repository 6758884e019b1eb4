/*
 * Fills the file-browser ListView with one row per entry of a file list. Each row gets an icon
 * chosen from whether the entry is a folder and from its extension, plus its name, its timestamp
 * and a shared checkbox handler. CreateDisplayFileList installs a fresh FAFileListAdapter on every
 * call. The other members read or refresh whatever adapter is installed, so they assume
 * CreateDisplayFileList has already run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using OTDR_Data_Transporter.SORFileIO;
using OTDR_Data_Transporter.SORFileIO.Reader;
using OTDR_Data_Transporter.OTDRCore;
using OTDR_Data_Transporter.Droid.Activity;


namespace OTDR_Data_Transporter.Droid
{
    /// <summary>
    /// One of the IAdapterState displays; it holds no items of its own and reads them back through
    /// the ListView's adapter.
    /// </summary>
    class CListViewAdapter : IAdapterState
    {
        ListView m_listView = null;

        public CListViewAdapter(MainActivity activity)
        {
            m_listView = activity.FindViewById<ListView>(Resource.Id.filelistview);
        }

        public AdapterView GetAdapterView()
        {
            return m_listView;
        }

        public int GetAdapterCount()
        {
            return m_listView.Count;
        }

        /// <summary>
        /// The cast requires the installed adapter to be an ArrayAdapter&lt;ListItem&gt;; position
        /// indexes the items in the order fileList enumerated them.
        /// </summary>
        public ListItem GetAdapterItem(int position)
        {
            return ((ArrayAdapter<ListItem>)m_listView.Adapter).GetItem(position);
        }

        public void CreateDisplayFileList(Context context, FileManager fileManager, Dictionary<string, bool> fileList, EventHandler onClickCheckBox)
        {
            // ファイル一覧のリストアイテムを作成
            List<ListItem> items = new List<ListItem>();

            // Only the keys are used; the bool value of each entry is ignored here.
            foreach (var file in fileList)
            {
                Bitmap image = null;

                //拡張子によって、サムネイルを表示する
                if (fileManager.getIsDir(file.Key))
                {
                    image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.folder);
                }
                else
                {
                    string extension = System.IO.Path.GetExtension(file.Key);

                    // The match is exact: only all-lower or all-upper extensions hit, so a name
                    // ending in .Jpg gets the general file icon.
                    if (extension == ".BMP" || extension == ".bmp" || extension == ".JPG" || extension == ".jpg" || extension == ".PNG" || extension == ".png")
                    {
                        image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.jpg);
                    }
                    else if (extension == ".PDF" || extension == ".pdf")
                    {
                        image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon_pdf);
                    }
                    else if (extension == ".sor" || extension == ".SOR")
                    {
                        image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon_waveform);
                    }
                    else
                    {
                        image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.general_file);
                    }
                }
                items.Add(new ListItem
                {
                    image = image,
                    filename = file.Key,
                    timestamp = fileManager.getTimeStamp(file.Key),
                    clickEvent = onClickCheckBox,
                });
            }

            // リストアイテムをセット
            // Replacing the adapter discards the old items; Update() afterwards works on this new
            // list.
            m_listView.Adapter = new FAFileListAdapter(context, 0, items);
        }

        /// <summary>
        /// Redraws after items change in place: NotifyDataSetChanged rebinds the rows and
        /// InvalidateViews forces the visible children to redraw.
        /// </summary>
        public void Update()
        {
            ((BaseAdapter)m_listView.Adapter).NotifyDataSetChanged();

            m_listView.InvalidateViews();
        }

        /// <summary>
        /// GetChildAt takes an index among the visible children, so the position is taken relative
        /// to the first visible one.
        /// </summary>
        public void Update(int position)
        {
            m_listView.Adapter.GetView(position, m_listView.GetChildAt(position - m_listView.FirstVisiblePosition), m_listView);
        }

        /// <summary>
        /// A single-column list has nothing to recompute on rotation.
        /// </summary>
        public void OnScreenRotation(Context context)
        {
        }
    }
}
