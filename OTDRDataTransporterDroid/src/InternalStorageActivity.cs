/*
 * Browses device storage from the external storage root, opens pictures, PDFs and SOR files,
 * creates folders, and copies a set of files from a wireless access point into the folder being
 * shown. ExecuteChangeDir builds each folder listing on a worker thread, replaces the ListView
 * adapter and path label, and is called again after every change. The send button uses the
 * "currentDir" and "fileList" intent extras: the caller's selection is expanded into a tree
 * through FlashAirAccessor, confirmed, then saved file by file by ExecuteSaveFile. SOR files are
 * parsed into a CWaveform that is handed to WaveformActivity through CSorFileDataStore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using OTDR_Data_Transporter.OTDRCore;
using OTDR_Data_Transporter.Droid.Activity.Common;
using OTDR_Data_Transporter.SORFileIO;
using OTDR_Data_Transporter.SORFileIO.Reader;

using AlertDialog = Android.App.AlertDialog;


namespace OTDR_Data_Transporter.Droid
{
    [Activity(Label = "Internal Storage")]
    class InternalStorageActivity : AppCompatActivity
    {
        /// <summary>
        /// Selects the title and message that DisplayErrorMessage shows.
        /// </summary>
        public enum ERROR_TYPE
        {
            CONNECTION_ERROR,
            FAILED_MAKE_FOLDER,
            FAILED_SAVE_FILE,
            INCOMPATIBLE_SORFORMAT_ERROR,
        }


        TextView m_path = null;
        ListView m_fileList = null;

        /// <summary>
        /// Root folder of the sent selection on the access point side; ExecuteSaveFile strips it
        /// from each path so the copy keeps only the structure below it.
        /// </summary>
        string m_transportFilesDir = "";
        /// <summary>
        /// Stays null when the activity starts without extras; the send button is disabled in that
        /// case, so it is never read.
        /// </summary>
        List<string> m_transportFileList = null;

        FileManager m_fileManager = null;   // ファイル管理クラスを作成


        public InternalStorageActivity ()
        {
            // Created in the constructor so it exists before OnCreate lists the starting folder.
            m_fileManager = new FileManager(new DeviceFileAccessor(), Android.OS.Environment.ExternalStorageDirectory.Path);
        }

     
        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            // ビューを表示する
            SetContentView(Resource.Layout.DeviceFileIOActivity);

            //アクションバーのホームボタンを有効にする
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // 表示エリアを取得する
            m_path = FindViewById<TextView>(Resource.Id.pathText);
            m_fileList = FindViewById<ListView>(Resource.Id.filelistview);

            // ファイルリストにファイルリストアダプタをセットする
            m_fileList.ItemClick += (sender, e) =>
            {
                // e.Position indexes the adapter installed by the latest ExecuteChangeDir.
                ListItem item = ((StorageFileListAdapter)m_fileList.Adapter).GetItem(e.Position);

                //タップされた位置のファイル名、ディレクトリかを取得する
                if (m_fileManager.getIsDir(item.filename))
                {
                    //タップされた位置のアイテムがディレクトリの場合は
                    //ディレクトリ移動を行う
                    string nextDir = m_fileManager.GetNextDirPath(item.filename);
                    // ExecuteChangeDir is async void, so the tap handler returns before the new
                    // listing appears.
                    ExecuteChangeDir(nextDir);
                }
                else
                {
                    //拡張子を判別する
                    string extension = System.IO.Path.GetExtension(item.filename).ToUpper();

                    // Extensions are upper-cased first, so any case matches; other file types are
                    // ignored on tap.
                    if (extension != ".BMP" && extension != ".PNG" && extension != ".JPG"
                        && extension != ".PDF" && extension != ".SOR")
                    {
                        return;
                    }
                    DisplayLoadFile(item.filename);
                }
            };

            // Starts the first listing before the buttons are wired; it finishes later on the UI
            // thread after the worker returns.
            ExecuteChangeDir(m_fileManager.currentDir); // カレントディレクトリの取込み

            // フォルダの追加ボタンが押された場合のイベント
            var addFolderButton = FindViewById<Button>(Resource.Id.addFolderButton);
            addFolderButton.Click += (sender, e) =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                View dialogView = this.LayoutInflater.Inflate(Resource.Layout.FolderEditDialog, this.FindViewById<ViewGroup>(Resource.Id.RriverName));
                EditText editText = dialogView.FindViewById<EditText>(Resource.Id.editText);
                editText.Hint = "folder name";

                alert.SetTitle(this.GetString(Resource.String.file_folder_add_title));
                alert.SetMessage(this.GetString(Resource.String.file_folder_add_message));
                alert.SetView(dialogView);
                alert.SetCancelable(true);
                alert.SetPositiveButton(this.GetString(Resource.String.ok), (dialogSender, dialgArgs) =>
                {
                    string currentDir = m_fileManager.currentDir;                // 現在のディレクトリパスを取得
                    string folderName = editText.Text;                   // 入力されたフォルダ名を取得
                    // MakeFolder reports failure as false; on success the current folder is listed
                    // again so the new folder shows.
                    if (m_fileManager.MakeFolder(currentDir, folderName))
                    {
                        ExecuteChangeDir(m_fileManager.currentDir);
                    }
                    else
                    {
                        DisplayErrorMessage(ERROR_TYPE.FAILED_MAKE_FOLDER);
                    }
                });

                alert.SetNegativeButton(this.GetString(Resource.String.cancel), (dialogSender, dialgArgs) =>
                {

                });

                alert.Create().Show();
            };


            // Send transportFiles
            var sendFileButton = FindViewById<Button>(Resource.Id.sendFileButton);
            // Any failure in finding the access point or building the tree leaves fileList null
            // and ends in the connection error; the exception itself is dropped.
            sendFileButton.Click += async (sender, e) =>
            {
                //ファイルリストを取得中のプログレスダイアログを表示する
                CProcessingDialog fileCheckDialog = new CProcessingDialog(this);
                fileCheckDialog.SetMessage(this.GetString(Resource.String.check_sending_files));
                fileCheckDialog.Show();

                CFileTransfer fileTransfer = new CFileTransfer();

                List<FileInfomation> fileList = null;              // ファイル一覧

                WifiNetworkManager manager = new WifiNetworkManager();
                var url = "";
                // Without an access point URL the tree is never requested, and fileList stays
                // null.
                if (manager.GetAccessPointUrl(this, ref url, true))
                {
                    try
                    {
                        fileList = await Task.Run(() =>
                        {
                            // The tree is built on a worker thread from the selection passed in by
                            // the caller; the processing dialog stays up until it returns.
                            return fileTransfer.CreateFileTree(new FlashAirAccessor(url), m_transportFilesDir, m_transportFileList);
                        });
                    }
                    catch (Exception e2)
                    {
                    }
                }
                // Dismissed on both outcomes, before either the confirmation dialog or the error
                // dialog appears.
                fileCheckDialog.Dismiss();

                if (fileList != null)
                {
                    // Dialog
                    AlertDialog.Builder alertDialog = new AlertDialog.Builder(this);
                    alertDialog.SetTitle(this.GetString(Resource.String.download_confirm_title));
                    alertDialog.SetMessage(this.GetString(Resource.String.download_confirm_message));
                    alertDialog.SetCancelable(true);
                    // Saving starts only after the user confirms; Cancel does nothing and keeps
                    // the current listing.
                    alertDialog.SetPositiveButton(this.GetString(Resource.String.ok), (dialogSender, dialgArgs) =>
                    {
                        // ファイルの保存
                        ExecuteSaveFile(m_transportFilesDir, fileList);
                    });

                    alertDialog.SetNegativeButton(this.GetString(Resource.String.cancel), (dialogSender, dialgArgs) =>
                    {

                    });
                    alertDialog.Create().Show();
                }
                else
                {
                    DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);
                }
            };

            // With no extras there is nothing to send, so the button is disabled; with extras,
            // both "currentDir" and "fileList" must be present.
            if (Intent.Extras != null)
            {
                m_transportFilesDir = Intent.Extras.GetString("currentDir");
                m_transportFileList = Intent.Extras.GetStringArrayList("fileList").ToList();
            }
            else
            {
                sendFileButton.Enabled = false;
            }
        }

        /// <summary>
        /// Images and PDFs go to an outside viewer through a FileProvider URI; SOR files are parsed
        /// here and shown in WaveformActivity.
        /// </summary>
        public async void DisplayLoadFile(string itemName)
        {
            CProcessingDialog dialog = new CProcessingDialog(this);
            dialog.SetMessage(this.GetString(Resource.String.view_ini_title));
            dialog.Show();


            var dir = m_fileManager.currentDir;
            var extension = System.IO.Path.GetExtension(itemName).ToUpper();

            var path = dir + "/" + itemName;
            // The authority is the package name plus ".fileprovider", which must match the
            // provider declared for the app for GetUriForFile to succeed.
            var uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, this.PackageName + ".fileprovider", new Java.IO.File(path));

            // A file that cannot be read or shown ends in the storage error, and the dialog is
            // dismissed either way.
            try
            {
                switch (extension)
                {
                    case ".BMP":
                    case ".JPG":
                    case ".PNG":
                        {
                            Intent intent = new Intent(Intent.ActionView);
                            intent.SetDataAndType(uri, "image/*");
                            // GrantReadUriPermission lets the receiving viewer read the content
                            // URI without storage access of its own.
                            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission | ActivityFlags.ResetTaskIfNeeded);
                            this.StartActivity(intent);
                        }
                        break;
                    case ".PDF":
                        {
                            Intent intent = new Intent(Intent.ActionView);
                            intent.SetDataAndType(uri, "application/pdf");
                            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission | ActivityFlags.ResetTaskIfNeeded);
                            this.StartActivity(intent);
                        }
                        break;
                
                    case ".SOR":
                        {
                            //バックグラウンドでソールファイルのパースおよびwaveformの計算
                            byte[] data = await Task.Run(() =>
                            {
                                // Only the file read runs on a worker; parsing and waveform
                                // building continue on the UI thread after the await.
                                return m_fileManager.getFileToMemory(dir + "/" + itemName);
                            });
                            CSorVer2 sor = new CSorVer2();
                            CSorFileReader reader = new CSorFileReader(data);
                            // A false result from ReadSor shows the unsupported-format message
                            // instead of opening the waveform.
                            if (reader.ReadSor(ref sor))
                            {
                                CWaveform waveform = new CWaveform();
                                CWaveformManager manager = new CWaveformManager(sor);
                                manager.createWaveForm(ref waveform);

                                var intent = new Intent(this, typeof(WaveformActivity));
                                intent.PutExtra("fileName", itemName);
                                // Stored before StartActivity so it is in place when the next
                                // screen looks it up; EventListActivity reads the same store.
                                CSorFileDataStore.SetWaveform(waveform);
                                this.StartActivity(intent);
                            }
                            else
                            {
                                DisplayErrorMessage(ERROR_TYPE.INCOMPATIBLE_SORFORMAT_ERROR);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception, including one from a viewer launch with no matching app, shows
                // the storage permission message.
                DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);
            }
            // Reached after both the normal path and the catch.
            dialog.Dismiss();
        }

        /// <summary>
        /// The listing runs on a worker. The rest continues on the UI thread, rebuilding every row
        /// with a static icon, no timestamp and no click handler, then swapping the adapter.
        /// </summary>
        private async void ExecuteChangeDir(string dirPath)
        {
            // ディレクトリのファイルリストを取得
            var fileList = await Task.Run(() =>
            {
                return m_fileManager.getFileList(dirPath);
            });


            // ファイル一覧のリストアイテムを作成
            List<ListItem> items = new List<ListItem>();
            foreach (var file in fileList)
            {
                Bitmap image = null;
                //拡張子によって、サムネイルを表示する
                if (m_fileManager.getIsDir(file.Key))
                {
                    image = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.folder);
                }
                else
                {
                    string extension = System.IO.Path.GetExtension(file.Key);

                    // This check is case-sensitive, so only all-lower or all-upper extensions get
                    // the matching icon, while the tap handler accepts any case.
                    if (extension == ".BMP" || extension == ".bmp" || extension == ".JPG" || extension == ".jpg" || extension == ".PNG" || extension == ".png")
                    {
                        image = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.jpg);
                    }
                    else if (extension == ".PDF" || extension == ".pdf")
                    {
                        image = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.icon_pdf);
                    }
                    else if (extension == ".sor" || extension == ".SOR")
                    {
                        image = BitmapFactory.DecodeResource(this.Resources,Resource.Drawable.icon_waveform);
                    }
                    else
                    {
                        image = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.general_file);
                    }
                }
                items.Add(new ListItem
                {
                    image = image,
                    filename = file.Key,
                    timestamp = "",
                    clickEvent = null,
                });
            }

            // The adapter swap and the label update both follow the listing; the label reads
            // m_fileManager.currentDir rather than dirPath.
            m_fileList.Adapter = new StorageFileListAdapter(this, 0, items);

            // 表示系を更新
            m_path.Text = "Path:" + m_fileManager.currentDir;
        }


        /// <summary>
        /// Copies each FileInfomation one at a time, advancing the progress dialog after each
        /// success and stopping at the first failure. Afterwards the current folder is listed
        /// again, whatever the outcome.
        /// </summary>
        private async void ExecuteSaveFile(string transportFilesDir, List<FileInfomation> fileList)
        {

            //プログレスダイアログを再生する
            CProgressDialog dialog = new CProgressDialog(this);
            dialog.SetProgressCount(0, fileList.Count);
            dialog.Show();

            CFileTransfer fileTransfer = new CFileTransfer();

            WifiNetworkManager manager = new WifiNetworkManager();
            var url = "";
            // result starts from the access point lookup, so with no access point the loop is
            // skipped and the error shows; with an access point and an empty fileList, no error
            // shows.
            bool result = manager.GetAccessPointUrl(this, ref url, true);
            if (result)
            {
                foreach (var info in fileList)
                {
                    //表示ディレクトリと取得パス分解
                    string infoPath = "";
                    if (transportFilesDir != "")
                    {
                        // Example: with transportFilesDir "/DCIM" and info.path "/DCIM/sub/a.sor",
                        // infoPath is "/sub/a.sor" and extract_path below is "/sub", so the file
                        // lands in currentDir + "/sub". When no root was given, the whole path is
                        // kept.
                        infoPath = info.path.Substring(transportFilesDir.Length);
                    }
                    else
                    {
                        infoPath = info.path;
                    }
                    string extract_path = infoPath.Substring(0, infoPath.LastIndexOf('/'));

                    // ファイル取得先パス作成＋ファイル名取得
                    string storagePath = m_fileManager.currentDir + extract_path;
                    dialog.SetFileName(info.name);

                    // A new FlashAirAccessor and DeviceFileAccessor are made for each file; the
                    // saved file goes under storagePath.
                    result = await Task.Run(() =>
                    {
                        return fileTransfer.ExecuteSaveFile(new FlashAirAccessor(url), new DeviceFileAccessor(),storagePath, info);
                    });

                    if (result == false)
                    {
                        // Files after the failed one are not attempted, and the progress count
                        // stays at the number already saved.
                        break;
                    }
                    dialog.AddProgressCount();
                }
            }
            dialog.Dismiss();

            if (result == false)
            {
                DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);
            }

            // 表示系を更新
            ExecuteChangeDir(m_fileManager.currentDir);
        }


        /// <summary>
        /// Back climbs one folder instead of leaving; if GetUpDir throws, the exception is dropped
        /// and the default Back handling runs.
        /// </summary>
        public override bool OnKeyDown([Android.Runtime.GeneratedEnumAttribute] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                try
                {
                    string nextDir = m_fileManager.GetUpDir();
                    ExecuteChangeDir(nextDir);
                    return true;
                }
                catch
                {

                }
            }
            return base.OnKeyDown(keyCode, e);
        }


        /// <summary>
        /// Every action bar item, including home, finishes the activity.
        /// </summary>
        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            Finish();
            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// エラーダイアログ表示（表示文字列は仮です。）
        /// </summary>
        public AlertDialog DisplayErrorMessage(ERROR_TYPE errorType)
        {

            // The returned dialog is already shown; it is null only for a value with no matching
            // case.
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            AlertDialog dialog = null;
            switch (errorType)
            {
                // CONNECTION_ERROR and FAILED_SAVE_FILE show the same storage permission title and
                // message.
                case ERROR_TYPE.CONNECTION_ERROR:           //ストレージにアクセスを拒否されたときのエラー
                    alert.SetTitle(this.GetString(Resource.String.local_file_IO_permission_denied_title));
                    alert.SetMessage(this.GetString(Resource.String.local_file_IO_permission_denied_message));
                    alert.SetPositiveButton(this.GetString(Resource.String.ok), (sender, e) => { });
                    dialog = alert.Create();
                    dialog.Show();
                    break;
                case ERROR_TYPE.FAILED_MAKE_FOLDER:
                    alert.SetTitle(this.GetString(Resource.String.create_folder_error_title));
                    alert.SetMessage(this.GetString(Resource.String.create_folder_error_message));
                    alert.SetPositiveButton(this.GetString(Resource.String.ok), (sender, e) => { });
                    dialog = alert.Create();
                    dialog.Show();
                    break;
                case ERROR_TYPE.FAILED_SAVE_FILE:
                    alert.SetTitle(this.GetString(Resource.String.local_file_IO_permission_denied_title));
                    alert.SetMessage(this.GetString(Resource.String.local_file_IO_permission_denied_message));
                    alert.SetPositiveButton(this.GetString(Resource.String.ok), (sender, e) => { });
                    dialog = alert.Create();
                    dialog.Show();
                    break;
                case ERROR_TYPE.INCOMPATIBLE_SORFORMAT_ERROR:
                    alert.SetTitle(this.GetString(Resource.String.unsupported_file_error_title));
                    alert.SetMessage(this.GetString(Resource.String.dialog_common_sorformat_error_message));
                    alert.SetPositiveButton(this.GetString(Resource.String.ok), (sender, e) => { });
                    dialog = alert.Create();
                    dialog.Show();
                    break;
                default:
                    break;

            }
            return dialog;
        }
    }
}
