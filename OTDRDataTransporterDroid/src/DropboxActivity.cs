/*
 * Lets the user pick a Dropbox folder and upload the files handed over in the starting intent into
 * it. Startup either reconnects Wi-Fi or mobile data first, using SSID flags and passwords kept in
 * the "Internet" shared preferences, or goes straight to Dropbox sign-in. Sign-in completion,
 * whether immediate or reported through OnResume, creates the FileManager that later listings,
 * folder creation, uploads and back navigation use. Failures swap the content view to a sign-in
 * style error layout, and Finish may ask about logging out before it returns an OK result to the
 * caller.
 */
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Runtime;

using Environment = Android.OS.Environment;
using Path = System.IO.Path;
using System;
using System.Linq;
using System.Collections.Generic;

using OTDR_Data_Transporter.Droid.Activity.Common;

namespace OTDR_Data_Transporter.Droid
{
    [Android.App.Activity(Label = "Dropbox")]
    public class DropboxActivity : Android.Support.V7.App.AppCompatActivity
    {
        /// <summary>
        /// Local folder the transported files live under; ExecuteSaveFile strips this prefix from
        /// each file path to rebuild the layout remotely. It is set only from the currentDir extra.
        /// </summary>
        private string m_transportFilesDir = "";
        /// <summary>
        /// Paths from the fileList extra, which the save button turns into a file tree. Without
        /// extras it stays null.
        /// </summary>
        private List<string> m_transportFileList = null;

        private TextView m_path;
        private ListView m_fileList;
        private Button m_makeFolderButton;
        private Button m_saveButton;

        /// <summary>
        /// Stays null until a sign-in step or Finish creates one; OnResume completes a sign-in only
        /// when it is non-null.
        /// </summary>
        private AuthManager m_authManager = null;
        /// <summary>
        /// Created on each completed sign-in and read by listing, folder creation, upload and back
        /// navigation; it is null before that.
        /// </summary>
        private FileManager m_fileManager = null;

        /// <summary>
        /// Starting folder given to each new FileManager.
        /// </summary>
        private const string DROPBOX_ROOT_DIR = "";

        /// <summary>
        /// Only sets the fields to null; all real setup happens in OnCreate.
        /// </summary>
        public DropboxActivity()
        {
            m_transportFileList = null;
            m_authManager = null;
            m_fileManager = null;
            m_transportFileList = null;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Shows the Up arrow. Its selection reaches the default branch of
            // OnOptionsItemSelected, which calls Finish.
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.SetHomeButtonEnabled(true);

            // The normal layout is set first so the views exist, with both buttons disabled until
            // sign-in completes.
            this.SetNormalLayout();

            // Without extras the transport fields keep their defaults, and no network change is
            // made.
            if (Intent.Extras != null)
            {
                m_transportFilesDir = Intent.Extras.GetString("currentDir");
                m_transportFileList =
                    Intent.Extras.GetStringArrayList("fileList").ToList();
            }

            // Runs synchronously until its first await, so on the direct sign-in path
            // m_authManager is already set when OnResume first runs.
            this.ExecuteStartUpTask();
        }

        /// <summary>
        /// Uploads the files in order below the current remote folder, keeping their folder layout
        /// below transportFilesDir. It stops at the first failure and refreshes the listing only if every file succeeded.
        /// For five files where the third fails, the progress shows 2 of 5, the list is not
        /// reloaded and the saving error is shown. With an empty list the loop does nothing and the
        /// listing is refreshed.
        /// </summary>
        private async void ExecuteSaveFile(
            string transportFilesDir, List<FileInfomation> fileList)
        {
            CProgressDialog dialog = new CProgressDialog(this);
            dialog.SetProgressCount(0, fileList.Count);
            dialog.Show();

            // Each file is copied on a background thread with fresh device and Dropbox accessors
            // built from the current access token.
            CFileTransfer fileTransfer = new CFileTransfer();
            bool isSuccess = true;

            foreach (FileInfomation info in fileList)
            {
                dialog.SetFileName(info.name);

                // As in InternalStorageActivity: "<dir>/A/x.sor" with name "x.sor" goes to
                // currentDir + "/A".
                string infoPath = (transportFilesDir != "") ? info.path.Substring(transportFilesDir.Length) : info.path;
                // With an empty transportFilesDir the full path is kept: "/A/B/y.sor" goes to
                // currentDir + "/A/B".
                string storagePath = m_fileManager.currentDir + infoPath.Substring(0, infoPath.LastIndexOf('/'));

                isSuccess = await Task.Run(() =>
                {
                    return fileTransfer.ExecuteSaveFile(
                        new DeviceFileAccessor(),
                        new DropboxFileAccessor(m_authManager.accessToken),
                        storagePath, info);
                });

                if (false == isSuccess)
                {
                    break;
                }

                dialog.AddProgressCount();
            }

            dialog.Dismiss();

            if (true == isSuccess)
            {
                // Reloading the current folder makes the newly uploaded files visible.
                ExecuteChangeDir(m_fileManager.currentDir);
            }
            else
            {
                DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);
            }
        }

        /// <summary>
        /// When the isNeedConnectionChange extra is true, picks the first scanned SSID whose "b"
        /// flag is set and connects with its stored "s" password; otherwise it signs in to Dropbox
        /// directly. Example: a scan of [A, B] with only B flagged and holding a password connects
        /// to B.
        /// </summary>
        private async void ExecuteStartUpTask()
        {
            if (Intent.Extras?.GetBoolean("isNeedConnectionChange") == true)
            {
                WifiNetworkManager wifiNetworkManager = new WifiNetworkManager();

                // Scanning runs off the UI thread; the order of the result decides which flagged
                // SSID wins.
                List<string> ssidList = await Task.Run(() =>
                {
                    return wifiNetworkManager.getSSIDList(this);
                });

                string selectedSSID = "";
                string selectedPassword = "";
                ISharedPreferences preferences =
                    GetSharedPreferences("Internet", FileCreationMode.Private);

                foreach (string ssid in ssidList)
                {
                    if (preferences.GetBoolean("b" + ssid, false))
                    {
                        selectedSSID = ssid;
                        selectedPassword = preferences.GetString("s" + ssid, "");
                        break;
                    }
                }

                // A flagged SSID without a stored password, or no flagged SSID at all, leaves the
                // password empty and falls to the manual path.
                if ("" != selectedPassword)
                {
                    this.ExecuteConnectWifi(selectedSSID, selectedPassword);
                }
                else
                {
                    DisplayWifiListDialog();
                    SetConnectionErrorLayout();

                    // Clears the flag of the chosen SSID so a later start does not select it
                    // automatically; ExecuteConnectWifi sets it again after a successful
                    // connection.
                    preferences.Edit().Remove("b" + selectedSSID).Commit();
                }
            }
            else
            {
                this.ExecuteAuthenticationSession();
            }
        }

        /// <summary>
        /// Closes any running sign-in session and picks the layout from isLinked. On the direct
        /// path this also runs right after OnCreate, so a sign-in that already completed there
        /// completes a second time and creates a second FileManager.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (null != m_authManager)
            {
                m_authManager.closeAuthenticationSession(this);

                if (true == m_authManager.isLinked)
                {
                    this.CompletedAuthenticationSession();
                }
                else
                {
                    this.SetAuthenticationErrorLayout();
                }
            }
        }

        /// <summary>
        /// Turns Wi-Fi on, scans on a background thread and lists the SSIDs. Tapping one connects
        /// with a stored password or asks for one, and the neutral button tries mobile data
        /// instead.
        /// </summary>
        private async void DisplayWifiListDialog()
        {
            WifiNetworkManager wifiNetworkManager = new WifiNetworkManager();
            wifiNetworkManager.setWifiState(this, true);

            List<string> ssidList = await Task.Run(() =>
            {
                return wifiNetworkManager.getSSIDList(this);
            });

            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            View view = (LayoutInflater.From(this)
                .Inflate(Resource.Layout.WifiConnectionDialog, null));

            var wifiListView = view.FindViewById<ListView>(Resource.Id.wifiConnectionList);
            var adapter = new ArrayAdapter<string>(
                this,
                global::Android.Resource.Layout.SimpleListItem1,
                ssidList);

            wifiListView.Adapter = adapter;

            builder.SetView(view);
            builder.SetTitle(GetString(Resource.String.selectWifi));
            builder.SetPositiveButton(GetString(Resource.String.back),
                (sender, e) =>
                {
                    return;
                });

            builder.SetNeutralButton(GetString(Resource.String.connectMobile),
                (sender, e) =>
                {
                    ExecuteConnectMobile();
                });

            builder.SetNegativeButton(GetString(Resource.String.no), (sender, e) =>
            {
                return;
            });

            AlertDialog wifiDialog = builder.Show();

            // Attached after Show because GetButton returns null before the dialog is shown; it
            // re-scans and rebinds the list in place.
            wifiDialog.GetButton((int)DialogButtonType.Positive).Click +=
                (async (sender, e) =>
                {
                    ssidList = await Task.Run(() =>
                    {
                        return wifiNetworkManager.getSSIDList(this);
                    });

                    adapter =
                        new ArrayAdapter<string>(
                            this,
                            global::Android.Resource.Layout.SimpleListItem1,
                            ssidList);

                    wifiListView.Adapter = adapter;
                });

            // Reads the SSID through the list view, so it sees the adapter installed by the latest
            // re-scan rather than the first one.
            wifiListView.ItemClick += ((sender, e) =>
            {
                int position = e.Position;
                ListView listView = e.Parent as ListView;

                ISharedPreferences preferences =
                    GetSharedPreferences("Internet", FileCreationMode.Private);
                string ssid = (string)listView.GetItemAtPosition(position);
                string password = preferences.GetString("s" + ssid, "");

                if ("" != password)
                {
                    this.ExecuteConnectWifi(ssid, password);
                    wifiDialog.Dismiss();
                }
                else
                {
                    this.DisplayPasswordInputDialog(ssid);
                    wifiDialog.Dismiss();
                }
            });
        }

        /// <summary>
        /// Asks for the password of one SSID. With cancelable off, back and outside taps do not
        /// close it, so only connecting or returning to the Wi-Fi list does.
        /// </summary>
        private void DisplayPasswordInputDialog(string ssid)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            View view = LayoutInflater.From(this)
                .Inflate(Resource.Layout.PasswordInputDialog, (ViewGroup)FindViewById(Resource.Id.layout_root));
            EditText passwordEditText = view.FindViewById<EditText>(Resource.Id.PasswordEditText);

            passwordEditText.Hint = "password";
            passwordEditText.InputType = (Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword);

            builder.SetMessage("SSID : " + ssid);

            builder.SetTitle(GetString(Resource.String.wifiPassword));

            builder.SetView(view);

            builder.SetCancelable(false);

            builder.SetPositiveButton(
                GetString(Resource.String.connectWifi),
                (dialogSender, args) =>
                {
                    this.ExecuteConnectWifi(ssid, passwordEditText.Text);
                });

            builder.SetNegativeButton(GetString(Resource.String.no), (dialogSender, args) =>
            {
                this.DisplayWifiListDialog();
            });

            Dialog passwordInputDialog = builder.Create();
            passwordInputDialog.Show();

            // Fetched after Show, as GetButton is null before then, and disabled until the length
            // rule below allows connecting.
            Button connectWifiButton =
                ((AlertDialog)passwordInputDialog)
                .GetButton((int)DialogButtonType.Positive);

            connectWifiButton.Enabled = false;
            passwordEditText.TextChanged += (sender, e) =>
            {
                // Eight characters or more enable connecting: "abcdefg" keeps the button off,
                // "abcdefgh" turns it on.
                if (passwordEditText.Text.Length >= 8)
                {
                    connectWifiButton.Enabled = true;
                }
                else
                {
                    connectWifiButton.Enabled = false;
                }
            };
        }

        /// <summary>
        /// Connects on a background thread, then records the outcome in the "Internet" preferences.
        /// Success stores the flag and password and moves on to Dropbox sign-in; failure drops only
        /// the password, so the flag stays set until a later startup that selects this SSID clears
        /// it.
        /// </summary>
        private async void ExecuteConnectWifi(string ssid, string password)
        {
            WifiNetworkManager wifiNetworkManager = new WifiNetworkManager();

            CProcessingDialog connectingDialog = new CProcessingDialog(this);
            connectingDialog.SetMessage(GetString(Resource.String.connecting));
            connectingDialog.Show();

            // The inner lambda is async, so Task.Run unwraps its Task<bool> and the await yields
            // the bool directly.
            bool isSuccess = await Task.Run(async () =>
            {
                return await wifiNetworkManager.connectWiFi(this, ssid, password);
            });

            connectingDialog.Dismiss();

            ISharedPreferences preferences = GetSharedPreferences("Internet", FileCreationMode.Private);

            ISharedPreferencesEditor editor = preferences.Edit();
            {
                if (true == isSuccess)
                {
                    editor.PutBoolean("b" + ssid, true);
                    editor.PutString("s" + ssid, password);
                    editor.Commit();

                    this.ExecuteAuthenticationSession();
                }
                else
                {
                    editor.Remove("s" + ssid);
                    editor.Commit();

                    // The error layout is set before the list dialog so the screen behind the
                    // dialog also offers another Wi-Fi selection.
                    SetConnectionErrorLayout();
                    this.DisplayWifiListDialog();
                }
            }
        }

        /// <summary>
        /// Same pattern for mobile data, but failure reopens the Wi-Fi list without changing the
        /// layout or any preference.
        /// </summary>
        private async void ExecuteConnectMobile()
        {
            WifiNetworkManager wifiNetworkManager = new WifiNetworkManager();

            CProcessingDialog connectingDialog = new CProcessingDialog(this);
            connectingDialog.SetMessage(GetString(Resource.String.connecting));
            connectingDialog.Show();

            bool isSuccess =
                await Task.Run(async () => { return await wifiNetworkManager.connectMobile(this); });

            connectingDialog.Dismiss();

            if (true == isSuccess)
            {
                this.ExecuteAuthenticationSession();
            }
            else
            {
                DisplayWifiListDialog();
            }
        }

        /// <summary>
        /// A new AuthManager replaces any earlier one. TryAuthentication decides whether an
        /// existing link can be used at once; otherwise an interactive session starts and OnResume
        /// completes it.
        /// </summary>
        private void ExecuteAuthenticationSession()
        {
            m_authManager = new AuthManager();

            if (true == m_authManager.TryAuthentication(this))
            {
                this.CompletedAuthenticationSession();
            }
            else
            {
                m_authManager.StartAuthenticationSession(this);
            }
        }

        /// <summary>
        /// SetNormalLayout re-inflates the view and disables both buttons, so enabling them must
        /// come after it. The new FileManager starts at DROPBOX_ROOT_DIR and its folder is listed.
        /// </summary>
        private void CompletedAuthenticationSession()
        {
            this.SetNormalLayout();

            m_fileManager = new FileManager(new DropboxFileAccessor(m_authManager.accessToken), DROPBOX_ROOT_DIR);

            m_makeFolderButton.Enabled = true;
            m_saveButton.Enabled = true;

            ExecuteChangeDir(m_fileManager.currentDir);
        }

        /// <summary>
        /// Fetches the entries of dirPath off the UI thread and shows them with icons; the
        /// directory checks and path label use the same captured manager as the listing. On an
        /// AggregateException the connection error layout and dialog replace the list.
        /// </summary>
        private async void ExecuteChangeDir(string dirPath)
        {
            CProcessingDialog dialog = new CProcessingDialog(this);
            dialog.SetMessage(GetString(Resource.String.fileAccess));
            dialog.Show();

            Dictionary<string, bool> fileList = null;
            bool isSuccess = true;
            // A second sign-in may replace m_fileManager while this listing runs.
            FileManager fileManager = m_fileManager;

            try
            {
                fileList = await Task.Run(() =>
                {
                    return fileManager.getFileList(dirPath);
                });
            }
            catch (AggregateException e)
            {
                isSuccess = false;
            }

            dialog.Dismiss();

            if (true == isSuccess)
            {
                var datas = new List<ListItem>();

                // Each key becomes one row with no timestamp or click action; taps are handled by
                // the list's ItemClick in SetNormalLayout.
                foreach (KeyValuePair<string, bool> item in fileList)
                {
                    Android.Graphics.Bitmap image;

                    if (true == fileManager.getIsDir(item.Key))
                    {
                        image =
                        Android.Graphics.BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.factory);
                    }
                    else
                    {
                        string extention = Path.GetExtension(item.Key);

                        // Extensions match only in all-lower or all-upper case: "a.jpg" and
                        // "a.JPG" get the picture icon, while "a.Jpg" falls to the generic file
                        // icon.
                        if (".BMP" == extention
                            || ".bmp" == extention
                            || ".JPG" == extention
                            || ".jpg" == extention
                            || ".PNG" == extention
                            || ".png" == extention)
                        {
                            image =
                                Android.Graphics.BitmapFactory.DecodeResource(
                                    this.Resources, Resource.Drawable.file_picture);
                        }
                        else if (".PDF" == extention || ".pdf" == extention)
                        {
                            image = Android.Graphics.BitmapFactory.DecodeResource(
                                this.Resources, Resource.Drawable.file_pdf);
                        }
                        else if (".sor" == extention || ".SOR" == extention)
                        {
                            image = Android.Graphics.BitmapFactory.DecodeResource(this.Resources,
                                Resource.Drawable.file_sor);
                        }
                        else
                        {
                            image = Android.Graphics.BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.file);
                        }
                    }

                    datas.Add(new ListItem
                    {
                        image = image,
                        filename = item.Key,
                        timestamp = "",
                        clickEvent = null
                    });
                }

                m_fileList.Adapter = new StorageFileListAdapter(this, 0, datas);

                // The label reads currentDir after the listing call has returned.
                m_path.Text = "Path:" + fileManager.currentDir;
            }
            else
            {
                this.DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);
            }
        }

        /// <summary>
        /// After confirmation, logs out, shows the sign-in error layout and starts a new
        /// interactive session on the same AuthManager, whose result OnResume handles.
        /// </summary>
        private void ExecuteLogout()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);

            builder.SetTitle(GetString(Resource.String.confirm));
            builder.SetMessage(GetString(Resource.String.logoutMsg));
            builder.SetCancelable(true);
            builder.SetPositiveButton(GetString(Resource.String.ok),
                (dialogSender, dialgArgs) =>
                {
                    m_authManager.ExecuteLogout(this);
                    this.SetAuthenticationErrorLayout();
                    m_authManager.StartAuthenticationSession(this);
                });

            builder.SetNegativeButton
                (GetString(Resource.String.no),
                (dialogSender, dialgArgs) =>
                {
                    return;
                });
            builder.Create().Show();
        }

        /// <summary>
        /// Inflates the Dropbox layout and wires fresh handlers to the new views. It runs again on
        /// each completed sign-in, and both buttons start disabled.
        /// </summary>
        public void SetNormalLayout()
        {
            SetContentView(Resource.Layout.Dropbox);
            m_makeFolderButton = FindViewById<Button>(Resource.Id.make_folder);
            m_makeFolderButton.Enabled = false;
            m_makeFolderButton.Click += (sender, e) =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                // Reuses the password dialog layout, with its PasswordEditText serving as the
                // folder name field.
                View view = LayoutInflater.From(this)
                .Inflate(Resource.Layout.PasswordInputDialog, (ViewGroup)FindViewById(Resource.Id.layout_root));
                EditText folderNameEditText = view.FindViewById<EditText>(Resource.Id.PasswordEditText);

                folderNameEditText.Hint = "folder name";

                builder.SetTitle(GetString(Resource.String.makeNewFolder));
                builder.SetMessage(GetString(Resource.String.inputFolderMsg));
                builder.SetView(view);
                builder.SetCancelable(true);
                builder.SetPositiveButton(GetString(Resource.String.ok),
                    (dialogSender, dialgArgs) =>
                    {
                        string pathOfFolder = m_fileManager.currentDir;
                        string nameOfFolder = folderNameEditText.Text;

                        // MakeFolder runs on the UI thread; the listing is refreshed only when it
                        // reports success, and a failure shows nothing.
                        if (true == m_fileManager.MakeFolder(pathOfFolder, nameOfFolder))
                        {
                            ExecuteChangeDir(m_fileManager.currentDir);
                        }
                    });

                builder.SetNegativeButton
                    (GetString(Resource.String.no),
                    (dialogSender, dialgArgs) =>
                    {
                        return;
                    });

                builder.Create().Show();
            };

            m_saveButton = FindViewById<Button>(Resource.Id.save_file);
            m_saveButton.Enabled = false;
            m_saveButton.Click += async (sender, e) =>
            {
                CProcessingDialog fileCheckDialog = new CProcessingDialog(this);
                fileCheckDialog.SetMessage(GetString(Resource.String.checkingFile));
                fileCheckDialog.Show();

                CFileTransfer fileTransfer = new CFileTransfer();
                // Builds the list of files to upload off the UI thread before asking for
                // confirmation.
                List<FileInfomation> fileList = await Task.Run(() =>
                {
                    return fileTransfer.CreateFileTree(
                        new DeviceFileAccessor(), m_transportFilesDir, m_transportFileList);
                });

                fileCheckDialog.Dismiss();

                AlertDialog.Builder builder = new AlertDialog.Builder(this);

                builder.SetTitle(GetString(Resource.String.confirm));
                builder.SetMessage(GetString(Resource.String.saveConformationMsg));
                builder.SetCancelable(true);
                builder.SetPositiveButton(GetString(Resource.String.ok),
                    (dialogSender, dialgArgs) =>
                    {
                        // Passes the same prefix that built the tree so ExecuteSaveFile can strip
                        // it from each path.
                        ExecuteSaveFile(m_transportFilesDir, fileList);
                    });

                builder.SetNegativeButton
                    (GetString(Resource.String.no),
                    (dialogSender, dialgArgs) =>
                    {
                        return;
                    });

                builder.Create().Show();
            };

            m_path = FindViewById<TextView>(Resource.Id.path);
            m_fileList = FindViewById<ListView>(Resource.Id.file_list);
            m_fileList.ItemClick += (sender, e) =>
            {
                StorageFileListAdapter adapter = (StorageFileListAdapter)(m_fileList.Adapter);
                ListItem item = adapter.GetItem(e.Position);

                // Only directory rows navigate; taps on files do nothing.
                if (m_fileManager.getIsDir(item.filename))
                {
                    string nextPath = m_fileManager.GetNextDirPath(item.filename);
                    ExecuteChangeDir(nextPath);
                }
            };
        }

        /// <summary>
        /// Replaces the content with the sign-in layout, whose button opens the Wi-Fi list. The
        /// file list fields still refer to the previous views until SetNormalLayout runs again.
        /// </summary>
        private void SetConnectionErrorLayout()
        {
            SetContentView(Resource.Layout.DropboxSignIn);

            var message_text_view = (TextView)this.FindViewById(Resource.Id.errorMsg);
            message_text_view.Text = GetString(Resource.String.cannotConnectServer);

            Button sign_in_button = (Button)this.FindViewById(Resource.Id.signInBtn);
            sign_in_button.Text = GetString(Resource.String.selectWifi);

            sign_in_button.Click +=
                (sender, e) =>
                {
                    DisplayWifiListDialog();
                };
        }

        /// <summary>
        /// Same sign-in layout, but its button retries authentication and then starts an
        /// interactive session whatever TryAuthentication returned. It needs m_authManager set, as
        /// it is on both call paths here.
        /// </summary>
        private void SetAuthenticationErrorLayout()
        {
            SetContentView(Resource.Layout.DropboxSignIn);

            var message_text_view = (TextView)this.FindViewById(Resource.Id.errorMsg);
            message_text_view.Text = GetString(Resource.String.failure_auth_session);

            Button sign_in_button = (Button)this.FindViewById(Resource.Id.signInBtn);
            sign_in_button.Text = GetString(Resource.String.login_Dropbox);

            sign_in_button.Click +=
                (sender, e) =>
                {
                    m_authManager.TryAuthentication(this);
                    m_authManager.StartAuthenticationSession(this);
                };
        }

        /// <summary>
        /// Back moves up one remote folder. Any exception in this block, including the one from a
        /// null m_fileManager before sign-in, is swallowed and the key falls through to the default
        /// handling.
        /// </summary>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                try
                {
                    string nextPath = m_fileManager.GetUpDir();
                    ExecuteChangeDir(nextPath);
                    return true;
                }
                catch
                {

                }
            }

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Values double as menu item ids and ordering: reload is 1 and change_account is 2.
        /// </summary>
        private enum AC_MENU
        {
            reload = 1,
            change_account,
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            IMenuItem reload;
            IMenuItem change_account;

            reload = menu.Add(0, (int)AC_MENU.reload, (int)AC_MENU.reload, GetString(Resource.String.refresh));
            // Refresh appears in the action bar when space allows, with an icon; logout stays in
            // the overflow menu.
            reload.SetShowAsAction(ShowAsAction.IfRoom);
            reload.SetIcon(Resource.Drawable.reload);

            change_account = menu.Add(0, (int)AC_MENU.change_account, (int)AC_MENU.change_account, GetString(Resource.String.logout_Dropbox));
            change_account.SetShowAsAction(ShowAsAction.Never);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Any id other than the two entries, such as the Up arrow, ends in Finish.
            switch (item.ItemId)
            {
                case (int)AC_MENU.reload:
                    // Before a sign-in there is no folder to reload.
                    if (m_fileManager != null)
                    {
                        ExecuteChangeDir(m_fileManager.currentDir);
                    }
                    break;
                case (int)AC_MENU.change_account:
                    this.ExecuteLogout();
                    break;
                default:
                    this.Finish();
                    break;
            }

            // The base handler is still called for every item, after the local handling.
            return base.OnOptionsItemSelected(item);

        }

        /// <summary>
        /// Uses a fresh AuthManager to check for a stored link. Without one the activity finishes
        /// at once; with one the user chooses to log out and finish, stay, or finish while still
        /// linked. Both finishing paths set the OK result first.
        /// </summary>
        public override void Finish()
        {
            m_authManager = new AuthManager();

            if (false == m_authManager.TryAuthentication(this))
            {
                this.PrepareFinish();
                base.Finish();
            }
            else
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);

                builder.SetTitle(GetString(Resource.String.confirm));
                builder.SetMessage(GetString(Resource.String.logoutFinishMsg));
                builder.SetPositiveButton(GetString(Resource.String.logoutFinish),
                    (sender, e) => {
                        this.PrepareFinish();
                        m_authManager.ExecuteLogout(this);
                        base.Finish();
                    });

                builder.SetNeutralButton(GetString(Resource.String.no), (sender, e) =>
                {
                    return;
                });

                builder.SetNegativeButton(GetString(Resource.String.noLogoutFinish),
                    (sender, e) => {
                        this.PrepareFinish();
                        base.Finish();
                    });

                builder.Show();
            }
        }

        private void PrepareFinish()
        {
            // Returns an OK result to the caller, carrying currentEvent set to true in an intent
            // aimed at WaveformActivity.
            Intent intent = new Intent(this, typeof(WaveformActivity));
            intent.PutExtra("currentEvent", true);

            SetResult(Result.Ok, intent);
        }

        /// <summary>
        /// Switches to the connection error layout and shows the saving error dialog, returning
        /// that dialog, or null for any other type.
        /// </summary>
        public AlertDialog DisplayErrorMessage(ERROR_TYPE errorType)
        {
            AlertDialog errorMessage = null;

            if (ERROR_TYPE.CONNECTION_ERROR == errorType)
            {
                SetConnectionErrorLayout();

                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle(Resource.String.savingErrorTitle);
                builder.SetMessage(Resource.String.savingErrorMsg);
                builder.SetPositiveButton(
                    GetString(Resource.String.ok), (sender, e) => { return; });

                errorMessage = builder.Create();
                errorMessage.Show();
            }

            return errorMessage;
        }

        /// <summary>
        /// CONNECTION_ERROR is the only member, so every call here takes the dialog branch.
        /// </summary>
        public enum ERROR_TYPE
        {
            CONNECTION_ERROR,
        }
    }
}
