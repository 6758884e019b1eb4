/*
 * Drives the main screen's file browser. It lists a device directory through a FileManager and
 * turns taps into directory changes, file opens or checkbox selection, reporting selection state
 * back to MainActivity. Directory listings and file downloads run on background tasks behind a
 * processing dialog, and the results are pushed into the current IAdapterState. Checked flags live
 * in the FileManager's fileList dictionary and are copied into each TextCheckbox view and adapter
 * item, so every selection path updates all three and then refreshes the transport button.
 * ChangeDisplayMode must be called before any list event or SetFileListData, because the adapter
 * state starts out null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;

using System.IO;

using OTDR_Data_Transporter.OTDRCore;
using OTDR_Data_Transporter.Droid.Activity.Common;
using OTDR_Data_Transporter.SORFileIO;

namespace OTDR_Data_Transporter.Droid
{
    public class FileListOperation
    {
        private const string FLASHAIR_ROOT_DIR = "";

        private MainActivity m_mainActivity;
        private FileManager m_fileManager;
        private IAdapterState m_adapterState;
        /// <summary>
        /// Set only by ResetFlashAirFileManager from the network vendor, so it stays NONE until
        /// that method first runs.
        /// </summary>
        private CONNECTED_DEVICE m_connectedDevice;
        public enum CONNECTED_DEVICE
        {
            NONE,
            FLASH_AIR,
            AQ1000,
            AQ1210,
            StationMode,
            OTHER,
        }

        public bool isActionMode { get; set; }
        public TextView pathText { get; set; }
        /// <summary>
        /// currentDir and fileList read through m_fileManager, so they follow the new manager
        /// whenever ResetFlashAirFileManager replaces it.
        /// </summary>
        public string currentDir { get { return m_fileManager.currentDir; } }
        public Dictionary<string, bool> fileList { get { return m_fileManager.getFileList(currentDir); } }
        public CONNECTED_DEVICE ConnectedDevice { get { return m_connectedDevice; } }

        public FileListOperation(MainActivity mainActivity)
        {
            isActionMode = false;
            m_mainActivity = mainActivity;

            // This accessor is built without an access point URL; ResetFlashAirFileManager builds
            // a new manager with the URL once a device type is detected.
            m_fileManager = new FileManager(new FlashAirAccessor(), FLASHAIR_ROOT_DIR);
            m_adapterState = null;

            m_connectedDevice = CONNECTED_DEVICE.NONE;
        }

        public void OnFileListClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            TextCheckbox itemCheckBox = e.View.FindViewById<TextCheckbox>(Resource.Id.checkbox);
            string itemText = itemCheckBox.text;

            // In action mode a tap toggles the item's checked flag instead of opening it. The flag
            // in fileList is the source, copied to the checkbox view and its adapter item, then
            // the transport button and list are refreshed.
            if (isActionMode)
            {
                bool isChecked = m_fileManager.fileList[itemText];
                m_fileManager.fileList[itemText] = !isChecked;
                itemCheckBox.Checked = m_fileManager.fileList[itemText];
                itemCheckBox.item.isChecked = m_fileManager.fileList[itemText];
                CheckSelectedFilesNum();

                m_adapterState.Update();
            }
            else
            {
                if (m_fileManager.getIsDir(itemText))
                {
                    ExecuteChangeDir(m_fileManager.GetNextDirPath(itemText));
                }
                else
                {
                    // The extension is compared upper-cased, so "trace.sor" and "TRACE.SOR" both
                    // open. Files with any other extension, or none, do nothing on tap.
                    var ext = System.IO.Path.GetExtension(itemText).ToUpper();
                    if (ext == ".BMP" ||
                        ext == ".PNG" ||
                        ext == ".JPG" ||
                        ext == ".PDF" ||
                        ext == ".SOR")
                    {
                        DisplayLoadFile(itemText);
                    }
                        
                }
            }
        }

        public void OnFileListLongTap(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // A long tap enters action mode and always marks the item checked rather than toggling
            // it, so long-pressing an already checked item leaves it checked.
            StartActionMode();
            TextCheckbox itemCheckBox = e.View.FindViewById<TextCheckbox>(Resource.Id.checkbox);
            var itemText = itemCheckBox.text;
            m_fileManager.fileList[itemText] = true;
            itemCheckBox.item.isChecked = true;
            itemCheckBox.Checked = true;
            CheckSelectedFilesNum();
        }

        /// <summary>
        /// Returns false when GetUpDir throws, so the caller can handle the back action itself. The
        /// listing loads asynchronously, so true only means a directory change was started.
        /// </summary>
        public bool UpDir()
        {
            bool isMoved = false;
            try
            {
                ExecuteChangeDir(m_fileManager.GetUpDir());
                isMoved = true;
            }
            catch
            {
                
            }
            return isMoved;
        }

        /// <summary>
        /// As async void, this returns to the caller once the dialog is shown, and the list is
        /// updated later on the UI context after the background listing completes. Any exception
        /// from getFileList is shown as a connection error, and the displayed list is left
        /// unchanged.
        /// </summary>
        public async void ExecuteChangeDir(string dirPath)
        {
            Dictionary<string, bool> fileList = null;

            CProcessingDialog dialog = new CProcessingDialog(m_mainActivity);
            dialog.SetMessage(m_mainActivity.GetString(Resource.String.request_data));
            dialog.Show();

            bool isSuccess = true;
            try
            {
                fileList = await Task.Run(() => { return m_fileManager.getFileList(dirPath); });
            }
            catch (Exception)
            {
                isSuccess = false;
            }

            // Dismissed before SetFileListData so the dialog closes whether or not the listing
            // succeeded.
            dialog.Dismiss();

            if (isSuccess)
            { SetFileListData(fileList); }
            else { m_mainActivity.DisplayErrorMessage(MainActivity.ERROR_TYPE.CONNECTION_ERROR); }
        }

        /// <summary>
        /// Downloads the file into memory, writes a copy to the app's external "temp" files
        /// directory, then opens it. Images and PDFs go to an external viewer through a
        /// FileProvider content URI, and SOR files are parsed into a waveform shown by
        /// WaveformActivity. A null download is reported as a connection error, and a failed or
        /// refused save as a file save error.
        /// </summary>
        public async void DisplayLoadFile(string itemName)
        {
            CProcessingDialog dialog = new CProcessingDialog(m_mainActivity);
            dialog.SetMessage(m_mainActivity.GetString(Resource.String.receive_data));
            dialog.Show();

            var accessor = new DeviceFileAccessor();
            var dir = m_fileManager.currentDir;

            // The directory is read into dir before the task starts, so the path uses the
            // directory that was current at tap time.
            byte[] file = await Task.Run(() => { return m_fileManager.getFileToMemory(dir + "/" + itemName); });

            if (file != null)
            {
                var tempDir = m_mainActivity.GetExternalFilesDir("temp").ToString();
                var path = tempDir + "/" + itemName;
                // The name comes from the device listing, so the target path must stay under
                // tempDir. When it does not, the && skips saveFile entirely and the save counts as
                // failed.
                var isSaveFile = IsInsideDirectory(tempDir, path) &&
                    await Task.Run(() => { return accessor.saveFile(file, tempDir, itemName); });

                if (isSaveFile)
                {
                    // The authority is the package name plus ".fileprovider" and must match the
                    // provider declared for the app. GrantReadUriPermission below lets the viewer
                    // read the content URI.
                    var uri = FileProvider.GetUriForFile(m_mainActivity, m_mainActivity.PackageName + ".fileprovider", new Java.IO.File(path));

                    var ext = System.IO.Path.GetExtension(itemName).ToUpper();
                    if (ext == ".BMP" ||
                        ext == ".JPG" ||
                        ext == ".PNG")
                    {
                        var intent = new Intent(Intent.ActionView);
                        intent.SetDataAndType(uri, "image/*");

                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded | ActivityFlags.GrantReadUriPermission);

                        m_mainActivity.StartActivity(intent);
                    }
                    else if (ext == ".PDF")
                    {
                        var intent = new Intent(Intent.ActionView);
                        intent.SetDataAndType(uri, "application/pdf");

                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ResetTaskIfNeeded | ActivityFlags.GrantReadUriPermission);

                        m_mainActivity.StartActivity(intent);
                    }
                    else if (ext == ".SOR")
                    {
                        // Parses the bytes already in memory, not the saved copy. ReadSor
                        // returning false means the contents could not be read in this format.
                        var sorVer2 = new CSorVer2();
                        var reader = new OTDR_Data_Transporter.SORFileIO.Reader.CSorFileReader(file);

                        if (reader.ReadSor(ref sorVer2))
                        {
                            var waveform = new CWaveform();
                            new CWaveformManager(sorVer2).createWaveForm(ref waveform);
                            var intent = new Intent(m_mainActivity, typeof(WaveformActivity));

                            intent.PutExtra("fileName", itemName);
                            // The waveform goes through the static CSorFileDataStore rather than
                            // the intent, so it must be stored before StartActivity; only the file
                            // name travels as an extra.
                            CSorFileDataStore.SetWaveform(waveform);
                            m_mainActivity.StartActivity(intent);
                        }
                        else
                        {
                            m_mainActivity.DisplayErrorMessage(MainActivity.ERROR_TYPE.INCOMPATIBLE_SORFORMAT_ERROR);
                        }
                    }
                }
                else
                {
                    m_mainActivity.DisplayErrorMessage(MainActivity.ERROR_TYPE.FILE_SAVE_ERROR);
                }
            }
            else
            {
                m_mainActivity.DisplayErrorMessage(MainActivity.ERROR_TYPE.CONNECTION_ERROR);
            }

            // Reached on every branch, so the dialog stays up until the viewer activity has been
            // started or the error shown.
            dialog.Dismiss();
        }

        /// <summary>
        /// Resolves both paths and checks that the second lies under the first. For example,
        /// baseDir "/x/temp" with path "/x/temp/a.sor" gives fullBase "/x/temp/" and returns true,
        /// while path "/x/temp/../a.sor" resolves to "/x/a.sor" and returns false. The separator
        /// appended to fullBase keeps "/x/temp2/a.sor" from matching; the comparison is ordinal, so
        /// case must match exactly.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var fullBase = System.IO.Path.GetFullPath(baseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            var fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }

        public void SetFileListData(Dictionary<string, bool> fileList)
        {
            pathText.Text = "Path:" + m_fileManager.currentDir;
            // onClickCheckBox is handed to the adapter so checkbox taps inside rows reach this
            // class, separately from the row click handlers.
            m_adapterState.CreateDisplayFileList(m_mainActivity, m_fileManager, fileList, onClickCheckBox);
        }

        /// <summary>
        /// Stores the adapter state used by every later list operation and subscribes the row tap
        /// and long-tap handlers to its view.
        /// </summary>
        public void ChangeDisplayMode(IAdapterState adapterState)
        {
            m_adapterState = adapterState;
            adapterState.GetAdapterView().ItemClick += OnFileListClick;
            adapterState.GetAdapterView().ItemLongClick += OnFileListLongTap;
        }

        /// <summary>
        /// A checkbox tap outside action mode starts it and forces the box checked, so the first
        /// tap always selects. After that, the box's own Checked value is written back to fileList
        /// and to the adapter item.
        /// </summary>
        private void onClickCheckBox(object sender, EventArgs e)
        {
            if (!isActionMode)
            {
                StartActionMode();
                ((TextCheckbox)sender).Checked = true;
            }

            bool isChecked = ((TextCheckbox)sender).Checked;
            string itemName = ((TextCheckbox)sender).text;
            m_fileManager.fileList[itemName] = isChecked;
            ((TextCheckbox)sender).item.isChecked = isChecked;
            CheckSelectedFilesNum();

            m_adapterState.Update();
        }

        public void StartActionMode()
        {
            isActionMode = true;
            m_mainActivity.StartActionMode(m_mainActivity);
            m_mainActivity.SetSubMenuLayout(MainActivity.SUBMENU_LAYOUT.SELECT_MODE);
        }

        /// <summary>
        /// Leaving action mode clears every selection. When action mode is already off, the call
        /// has no effect.
        /// </summary>
        public void EndActionMode()
        {
            if (isActionMode)
            {
                isActionMode = false;
                ChangeAllCheckbox(false);
                m_mainActivity.SetSubMenuLayout(MainActivity.SUBMENU_LAYOUT.NORMAL);
            }
        }

        /// <summary>
        /// Sets every row to one state. GetChildAt returns null for rows without a child view, and
        /// those are skipped, but their adapter items and the fileList flags are still set.
        /// </summary>
        public void ChangeAllCheckbox(bool isChecked)
        {
            int count = m_adapterState.GetAdapterCount();
            var view = m_adapterState.GetAdapterView();

            for (int i = 0; i < count; i++)
            {
                var childView = view.GetChildAt(i);
                if (childView != null)
                {
                    childView.FindViewById<TextCheckbox>(Resource.Id.checkbox).Checked = isChecked;
                }

                m_adapterState.GetAdapterItem(i).isChecked = isChecked;
            }

            var fileList = m_fileManager.fileList;
            // Keys are copied into a list first, so the dictionary is not written while its own
            // Keys collection is being enumerated.
            var fileKeyList = new List<string>(fileList.Keys);
            foreach (var key in fileKeyList)
            {
                fileList[key] = isChecked;
            }

            CheckSelectedFilesNum();

            m_adapterState.Update();
        }

        public void onScreenRotation(Context context)
        {
            m_adapterState.OnScreenRotation(context);
        }

        /// <summary>
        /// Returns the names whose flag is true, in the dictionary's enumeration order, or an empty
        /// list when nothing is checked.
        /// </summary>
        public List<string> MakeTransportFileList()
        {
            List<string> transportFileList = new List<string>();

            var fileList = m_fileManager.fileList;
            var fileKeyList = new List<string>(fileList.Keys);
            foreach (var key in fileKeyList)
            {
                if (fileList[key]) { transportFileList.Add(key); }
            }

            return transportFileList;
        }

        public string CreateZipFile(string sourceDirectory, string saveFileDirectory)
        {
            return m_fileManager.CreateZipFile(sourceDirectory, saveFileDirectory);
        }

        /// <summary>
        /// Chooses the device type from the Wi-Fi network vendor. It tests an exact match against
        /// one vendor constant, then containment of the upper-cased vendor in the other constant,
        /// and treats anything else as the third type. The action bar title is set on every call.
        /// </summary>
        public void ResetFlashAirFileManager(string accessPointUrl)
        {
            var prevConnectedDevice = m_connectedDevice;
            var networkVendor = new WifiNetworkManager().GetNetworkVendor(m_mainActivity);

            if (networkVendor.Equals(WifiNetworkManager.BSSID_VENDOR_WELBETOR))
            {
                m_mainActivity.SupportActionBar.SetTitle(Resource.String.app_bar_connected_AQ1000);
                m_connectedDevice = CONNECTED_DEVICE.AQ1000;
            }
            else if (WifiNetworkManager.BSSID_VENDOR_TOSHIBA.Contains(networkVendor.ToUpper()))
            {
                m_mainActivity.SupportActionBar.SetTitle(Resource.String.app_bar_connected_flash_air);
                m_connectedDevice = CONNECTED_DEVICE.FLASH_AIR;
            }
            else
            {
                m_mainActivity.SupportActionBar.SetTitle(Resource.String.app_bar_connected_AQ1210);
                m_connectedDevice = CONNECTED_DEVICE.AQ1210;
            }

            // The FileManager, with its directory and checked flags, is replaced only when the
            // device type changes. The first call always replaces it because no branch sets NONE,
            // but reconnecting to the same type keeps the old accessor and its earlier URL.
            if (prevConnectedDevice != m_connectedDevice)
            {
                m_fileManager = new FileManager(new FlashAirAccessor(accessPointUrl), FLASHAIR_ROOT_DIR);
            }
        }

        /// <summary>
        /// Enables the transport button when at least one flag in fileList is true and disables it
        /// otherwise. The loop stops at the first checked entry.
        /// </summary>
        private void CheckSelectedFilesNum()
        {
            var fileList = m_fileManager.fileList;
            var fileKeyList = new List<string>(fileList.Keys);
            var isExistChecked = false;
            foreach (var key in fileKeyList)
            {
                if (fileList[key]) 
                {
                    isExistChecked = true;
                    break; 
                }
            }

            m_mainActivity.ChangeTransportButtonState(isExistChecked);
        }
    }
}
