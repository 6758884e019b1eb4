/*
 * Shows the file list as a grid of tiles whose column count follows the screen width, first with
 * static icons and then with real previews filled in by a background task. CreateDisplayFileList
 * builds one ListItem per entry and records the grid position of each image and SOR file in a
 * CThumbnailInfo. It then installs the adapter and starts ExecuteLoadFileThumbnail. That task
 * reads each recorded file and replaces the item's image with a decoded picture or a drawn
 * waveform. It then posts NotifyDataSetChanged through the Handler made in the constructor. The
 * recorded positions stay valid only while the installed adapter holds the same items in the same
 * order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;

using OTDR_Data_Transporter.SORFileIO.Reader;
using OTDR_Data_Transporter.OTDRCore;
using OTDR_Data_Transporter.Droid.Activity;



namespace OTDR_Data_Transporter.Droid
{
    /// <summary>
    /// Links a file that needs a real preview to the index of its ListItem in the grid adapter.
    /// </summary>
    class CThumbnailInfo
    {
        public string filePath { get; set; }
        public int position { get; set; }
    };


    class CThumbnailAdapter : IAdapterState
    {
        GridView m_gridView = null;
        Handler m_handler = null;

        public CThumbnailAdapter(MainActivity activity)
        {
            m_gridView = activity.FindViewById<GridView>(Resource.Id.thumbnailgridview);
            CalcNumOfColmuns(activity);
            // A Handler made with no arguments posts to the looper of the thread that runs this
            // constructor, which is where the background task sends its refresh.
            m_handler = new Handler();
        }

        public AdapterView GetAdapterView()
        {
            return m_gridView;
        }

        public int GetAdapterCount()
        {
            return m_gridView.Count;
        }

        public ListItem GetAdapterItem(int position)
        {
            return ((ArrayAdapter<ListItem>)m_gridView.Adapter).GetItem(position);
        }

        // ファイル一覧を作成する
        public void CreateDisplayFileList(Context context, FileManager fileManager, Dictionary<string, bool> fileList, EventHandler onClickCheckBox)
        {
            // ファイル一覧のリストアイテムを作成
            List<ListItem> items = new List<ListItem>();
            // Counts every entry, including folders and files without previews, so it always
            // equals the item's index in items.
            int pos = 0;

            List<CThumbnailInfo> infos = new List<CThumbnailInfo>();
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

                    if (extension == ".BMP" || extension == ".bmp" || extension == ".JPG" || extension == ".jpg" || extension == ".PNG" || extension == ".png")
                    {
                        image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.jpg);
                        // Only image and SOR files are queued for a real preview; PDFs, folders
                        // and other files keep their static icon.
                        infos.Add(new CThumbnailInfo { filePath = file.Key, position = pos });
                    }
                    else if (extension == ".PDF" || extension == ".pdf")
                    {
                        image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon_pdf);
                    }
                    else if (extension == ".sor" || extension == ".SOR")
                    {
                        image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon_waveform);
                        infos.Add(new CThumbnailInfo { filePath = file.Key, position = pos });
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

                pos++;
            }

            // リストアイテムをセット
            m_gridView.Adapter = new FAThumbnailAdapter(context, 0, items);

            // Runs after the adapter is set because the task reads items back from
            // m_gridView.Adapter by position.
            ExecuteLoadFileThumbnail(context, fileManager, infos);
        }

        public void Update()
        {
            ((BaseAdapter)m_gridView.Adapter).NotifyDataSetChanged();

            m_gridView.InvalidateViews();
        }

        public void Update(int position)
        {
            m_gridView.Adapter.GetView(position, m_gridView.GetChildAt(position - m_gridView.FirstVisiblePosition), m_gridView);
        }

        public void OnScreenRotation(Context context)
        {
            CalcNumOfColmuns(context);
        }

        private void CalcNumOfColmuns(Context context)
        {
            var windowSize = context.Resources.DisplayMetrics;
            // Sizes columns to about 180 dp each: a 1080-pixel-wide screen at density 3.0 gives
            // 1080 / 540 = 2 columns after the cast truncates.
            m_gridView.SetNumColumns((int)(windowSize.WidthPixels / (windowSize.Density * 180)));
        }

        /// <summary>
        /// async void, so the caller does not wait; items show their placeholder icons until each
        /// preview is ready.
        /// </summary>
        private async void ExecuteLoadFileThumbnail(Context context ,FileManager fileManager, List<CThumbnailInfo> infos)
        {
            // ファイルからバイナリを読み込む処理
                await Task.Factory.StartNew(() =>
                {
                    int infoCount = infos.Count;
                    // Item images are changed in place on this worker thread; only the refresh is
                    // posted back.
                    ArrayAdapter<ListItem> adapter = (ArrayAdapter<ListItem>)m_gridView.Adapter;

                    for (int i = 0; i < infoCount; i++)
                    {
                        int position = infos[i].position;                           // 編集対象のリストアイテムの位置
                        ListItem item = adapter.GetItem(position);

                        // 編集対象の内容
                        string fileName = infos[i].filePath;

                        //ファイルから読み込み
                        byte[] data = fileManager.getFileToMemory(fileManager.currentDir + "/" + fileName);

                        // When the file cannot be read, the placeholder stays and no refresh is
                        // posted for it.
                        if (data != null)
                        {
                            // 拡張子を取得
                            string extension = System.IO.Path.GetExtension(fileName);

                            // 拡張子により、ファイル内容を解釈して表示データを作成
                            if (extension == ".BMP" || extension == ".bmp" || extension == ".JPG" || extension == ".jpg" || extension == ".PNG" || extension == ".png")
                            {
                                Bitmap image = null;
                                image = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                                // A file that does not decode as a bitmap falls back to the
                                // generic image icon.
                                if (image != null)
                                {
                                    item.image = image;
                                }
                                else
                                {
                                    item.image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.jpg);
                                }
                            }
                            else if (extension == ".sor" || extension == ".SOR")
                            {
                                List<int> points = new CSorFileReader(data).ReadDataPoints();
                                if (points != null)
                                {
                                    // The thumbnail is drawn at 320 by 240 dp; at density 2.0 that
                                    // is a 640 by 480 pixel bitmap.
                                    var windowSize = context.Resources.DisplayMetrics;
                                    var width = (int)(windowSize.Density * 320);
                                    var height = (int)(windowSize.Density * 240);


                                    var manager = new CWaveformManager(null);
                                    // The points are thinned by GetDecimatedDataPoints with 1000
                                    // as its count argument before CThumbnailView draws them.
                                    var reduckPoints = manager.GetDecimatedDataPoints(points, 1000);
                                    var view = new Activity.MainActivity.Display.CThumbnailView(context, reduckPoints);
                                    view.Measure(width, height);

                                    // The view is never attached to a window, so it is measured,
                                    // laid out and drawn by hand onto a Canvas over a new ARGB
                                    // bitmap, which becomes the item's image.
                                    Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                                    Canvas canvas = new Canvas(bitmap);
                                    view.Layout(0, 0, width, height);
                                    view.Draw(canvas);

                                    item.image = bitmap;

                                }
                                else
                                {
                                    item.image = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon_waveform);
                                }
                            }

                            // A refresh is posted for each file, so previews appear one by one
                            // rather than after the whole loop.
                            m_handler.Post(() =>
                            {
                                adapter.NotifyDataSetChanged();
                            });
                        }
                    }
                });
        }
    }
}
