/*
 * Runs the app's main screen. It checks storage and location permissions, then reaches a remote
 * access point either over a Wi-Fi SSID or through a typed IP address, and shows the remote file
 * list in a list or thumbnail layout through the shared FileListOperation. On a successful
 * connection the views are rebuilt by SetActivityLayout (or were built just before start-up),
 * ResetFlashAirFileManager receives the access point URL and ExecuteChangeDir lists currentDir. On
 * failure DisplayErrorMessage swaps in the error layout, and in the two connect methods dismissing
 * it reopens the picker they came from. SSID flags and passwords live in the "FlashAir" shared
 * preferences, while IP history goes through StationModeData. Selected files are first copied from
 * the access point into the external temp folder and only then handed to DropboxActivity or to a
 * mail app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using FlashAirClient;
using OTDR_Data_Transporter.Droid.Activity;
using OTDR_Data_Transporter.Droid.Activity.Common;
using OTDR_Data_Transporter.Droid.Model;
using AlertDialog = Android.App.AlertDialog;
using Environment = System.Environment;
using File = Java.IO.File;

using FileMode = System.IO.FileMode;
using Path = System.IO.Path;

namespace OTDR_Data_Transporter.Droid
{
    /// <summary>
    /// ConfigurationChanges lists orientation, keyboard and screen size, so Android calls
    /// OnConfigurationChanged instead of recreating the activity. Fields such as m_currentLayout,
    /// m_isStationMode and the FileListOperation therefore survive a rotation.
    /// </summary>
    [Activity(Label = "OTDR Data Transporter"
        , Icon = "@drawable/ic_launcher"
        , MainLauncher = true
        , ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class MainActivity
        : AppCompatActivity
        , ActionMode.ICallback
    {
        /// <summary>
        /// Request codes for StartActivityForResult, matched in OnActivityResult. The mail intent
        /// in CreateAtatchmentFiles uses 0, which matches neither case, so returning from the mail
        /// app triggers no reconnect.
        /// </summary>
        private const int DROPBOX_REQUEST = 1;
        private const int LOCATIONSERVICE_REQUEST = 2;

        /// <summary>
        /// Name of the private shared preferences file. Two keys are kept per SSID: "b" + SSID is a
        /// boolean set after a successful connection, and "s" + SSID holds the password. For an
        /// SSID "X" they are "bX" and "sX".
        /// </summary>
        const string NETWORK_PREFS_NAME = "FlashAir";

        /// <summary>
        /// Subfolder name passed to GetExternalFilesDir. Uploads copy files straight into it, while
        /// mail attachments go into its "mail" child, which is emptied before each run.
        /// </summary>
        private const string EXTERNAL_TEMP_DIR_NAME = "temp";

        private const int NUM_OF_ATATCHMENT_FILES = 5;

        /// <summary>
        /// ボタンたち
        /// </summary>
        private Button m_downloadButton;
        private Button m_uploadButton;
        private Button m_mailButton;

        /// <summary>
        /// ネットワーク系
        /// </summary>
        private WifiNetworkManager m_wifiNetworkManager;

        /// <summary>
        /// ファイル操作クラス
        /// </summary>
        private FileListOperation m_fileListOperation;

        /// <summary>
        /// Only its parity is used. Odd means the thumbnail layout is shown and the menu shows the
        /// rows icon; even means the file list layout. ChangeDisplayMode increments it, and only
        /// after a successful URL check.
        /// </summary>
        private int m_activityChangeCount;

        /// <summary>
        /// 現在の表示形式
        /// </summary>
        private ACTIVITY_LAYOUT m_currentLayout = ACTIVITY_LAYOUT.FILELIST;

        /// <summary>
        /// 選択モードのインスタンス
        /// </summary>
        private ActionMode m_mode = null;

        /// <summary>
        /// パーミッション許可
        /// </summary>
        private const int PERMISSIONS_REQUEST_CODE_ACCESS_WIFI_STATE = 1;
        private const int PERMISSIONS_REQUEST_CODE_ACCESS_NETWORK_STATE = 2;
        private const int PERMISSIONS_REQUEST_CODE_CHANGE_WIFI_STATE = 3;
        private const int PERMISSIONS_REQUEST_CODE_INTERNET = 4;
        private const int PERMISSIONS_REQUEST_CODE_READ_EXTERNAL_STORAGE = 5;
        private const int PERMISSIONS_REQUEST_CODE_WRITE_EXTERNAL_STORAGE = 6;
        /// <summary>
        /// OnCreate passes the coarse location code as the single request code for the whole batch
        /// of missing permissions, and OnRequestPermissionsResult matches on that code.
        /// </summary>
        private const int PERMISSIONS_REQUEST_CODE_ACCESS_COARSE_LOCATION = 7;

        /// <summary>
        /// Set to true when ExecuteConnectLocalNetwork succeeds and to false when
        /// ExecuteConnectWifi succeeds. ExecuteStartUpTask and Reload leave it unchanged.
        /// ExecutePrepareUploadFile sends its inverse to DropboxActivity as
        /// "isNeedConnectionChange".
        /// </summary>
        private bool m_isStationMode = false;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public MainActivity()
        {
            // Runs before OnCreate. This single manager serves every access point URL check, while
            // scans and SSID connects create their own WifiNetworkManager instances.
            // FileListOperation keeps a reference to this activity.
            m_wifiNetworkManager = new WifiNetworkManager();
            m_fileListOperation = new FileListOperation(this);
            m_activityChangeCount = 0;
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Startup continues on exactly one of two paths. If every permission is already
            // granted, the layout and connection run here; otherwise they run from
            // OnRequestPermissionsResult once the user grants them.
            base.OnCreate(bundle);

            SupportActionBar.SetTitle(Resource.String.application_name);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetIcon(Resource.Drawable.icon_downloadbox);

            List<string> permissions = CheckPermission();

            // Building the layout before ExecuteStartUpTask matters because that method lists
            // files without calling SetActivityLayout itself.
            if (permissions.Count == 0)
            {
                SetActivityLayout(m_currentLayout);
                ExecuteStartUpTask();
            }
            else
            {
                // All missing permissions are requested in one call, so one callback reports them
                // together.
                RequestPermissions(permissions.ToArray(), PERMISSIONS_REQUEST_CODE_ACCESS_COARSE_LOCATION);
            }
        }

        /// <summary>
        /// Returns only the permissions that are not yet granted, out of read storage, write
        /// storage and coarse location. An empty list means nothing needs to be requested.
        /// </summary>
        private List<string> CheckPermission()
        {
            List<string> listPermissions = new List<string>();

            if (CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                listPermissions.Add(Android.Manifest.Permission.ReadExternalStorage);
            }

            if (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                listPermissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            }

            if (CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted)
            {
                listPermissions.Add(Android.Manifest.Permission.AccessCoarseLocation);
            }

            return listPermissions;
        }

        /// <summary>
        /// パーミッションチェック完了後、処理されるフォールバック関数
        /// ※ Activityのメソッドをoverride
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="permissions"></param>
        /// <param name="grantResults"></param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Only the batch code from OnCreate is handled here, and that case returns early. Any
            // other code falls through to the base implementation.
            switch (requestCode)
            {
                case PERMISSIONS_REQUEST_CODE_ACCESS_COARSE_LOCATION:
                    {
                        // A single denial stops the scan and closes the activity. An empty
                        // grantResults array leaves allGranted true, so startup proceeds.
                        int grantResultLength = grantResults.Length;
                        bool allGranted = true;
                        for (int i = 0; i < grantResultLength; i++)
                        {
                            if (grantResults[i] != Android.Content.PM.Permission.Granted)
                            {
                                allGranted = false;
                                break;
                            }
                        }

                        if (allGranted)
                        {
                            SetActivityLayout(m_currentLayout);
                            ExecuteStartUpTask();
                        }
                        else
                        {
                            // Without these permissions the activity closes instead of showing a
                            // screen that cannot work.
                            Finish();
                        }
                        return;
                    }
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// アクティビティが閉じた際に
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="data"></param>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // DROPBOX_REQUEST reconnects only when the upload activity returns Ok.
            // LOCATIONSERVICE_REQUEST reconnects whatever the result. Any other code, including
            // the mail intent's 0, does nothing.
            switch(requestCode)
            {
                case DROPBOX_REQUEST:
                    if (resultCode == Result.Ok)
                    {
                        ExecuteStartUpTask();
                    }
                    break;
                case LOCATIONSERVICE_REQUEST:
                    ExecuteStartUpTask();
                    break;
            }
        }

        /// <summary>
        /// Start-up connection. It first tries the access point URL directly. If that fails, it
        /// shows the error layout and looks for a visible SSID that was marked as connected before.
        /// It reconnects to that SSID with its stored password, or opens the SSID list when none is
        /// found.
        /// </summary>
        private async void ExecuteStartUpTask()
        {
            CProcessingDialog iniDownloadDialog = new CProcessingDialog(this);
            iniDownloadDialog.SetMessage(GetString(Resource.String.dialog_flashair_connect));
            iniDownloadDialog.Show();
            string accessPointUrl = "";
            // The lambda captures accessPointUrl and passes it by ref, so after the await the
            // local holds whatever GetAccessPointUrl wrote. This call passes false as the last
            // argument, while the other callers pass true.
            bool isConnected = await Task.Run(() => m_wifiNetworkManager.GetAccessPointUrl(this, ref accessPointUrl, false));
            iniDownloadDialog.Dismiss();

            if (isConnected)
            {
                // Unlike the other connect paths, no SetActivityLayout is called here. OnCreate
                // and OnRequestPermissionsResult build the layout just before calling this method.
                m_fileListOperation.ResetFlashAirFileManager(accessPointUrl);

                m_fileListOperation.ExecuteChangeDir(m_fileListOperation.currentDir);
                return;
            }
            else
            {
                // 存在しない場合はSSID検索を行うためにWifi一覧を表示する
                SetErrorLayout();

                ISharedPreferences sharedPreferences = GetSharedPreferences(NETWORK_PREFS_NAME, FileCreationMode.Private);
                // Task.Run unwraps the async lambda, so the await yields the SSID string itself.
                // It is "" when no scanned SSID has a "b" flag.
                string networkSSID = await Task.Run(() => this.SearchNetworkHistory());
                if (networkSSID != "")
                {
                    // A missing password reads as "", and ExecuteConnectWifi is still called with
                    // it.
                    string password = sharedPreferences.GetString("s" + networkSSID, "");

                    // 電波府のある場合は他のSSIDと同じように接続する
                    ExecuteConnectWifi(networkSSID, password);
                }
                else
                {
                    // マークを解除する
                    ISharedPreferencesEditor sharedPreferencesEditor = sharedPreferences.Edit();

                    sharedPreferencesEditor.Remove("b" + networkSSID);
                    // No known SSID is in range, so the user chooses one from a fresh scan.
                    DisplayWifiListDialog();
                }
                sharedPreferences = null;
            }
        }

        /// <summary>
        /// SSID一覧別ページのダイアログ
        /// </summary>
        private async void DisplayWifiListDialog()
        {
            // A separate manager instance is used for scanning. The handlers below capture it, so
            // later rescans reuse it.
            WifiNetworkManager wifiNetworkManager = new WifiNetworkManager();

            wifiNetworkManager.setWifiState(this, true);

            // FlashAirワイヤレスSSIDの検索
            List<string> ssidList = await Task.Run(() => wifiNetworkManager.getFlashAirSSIDList(this));

            AlertDialog.Builder wifiSelectBuilder = new AlertDialog.Builder(this);

            View wifiSelectView = ((LayoutInflater)this.GetSystemService(LayoutInflaterService)).Inflate(Resource.Layout.listview, null);

            ListView listView = wifiSelectView.FindViewById<ListView>(Resource.Id.listView);

            // リストビュー表示用アダプタ用意
            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, ssidList);
            listView.Adapter = adapter;

            // 検索アプリのビューをセット
            wifiSelectBuilder.SetView(wifiSelectView);

            wifiSelectBuilder.SetTitle(this.GetString(Resource.String.dialog_wifi_select));

            // These no-op listeners only make the three buttons exist. Their real behaviour is
            // attached after Show, because GetButton returns a button only once the dialog is
            // shown.
            wifiSelectBuilder.SetPositiveButton(Resource.String.button_refresh, (sender, e) =>
            {
                return;
            });

            wifiSelectBuilder.SetNegativeButton(Resource.String.button_cansel, (sender, e) =>
            {
                return;
            });

            wifiSelectBuilder.SetNeutralButton(Resource.String.button_targethands, (sender, e) =>
            {
                return;
            });

            // 接続先選択ダイアログ表示
            AlertDialog wifiDialog = wifiSelectBuilder.Show();

            // 再検索のイベントハンドラ
            wifiDialog.GetButton((int)DialogButtonType.Positive).Click += async delegate (object sender, EventArgs e)
            {
                // Attaching Click to the button itself replaces the dialog's own listener, so
                // Refresh rescans and rebinds the list without closing the dialog. A new adapter
                // is built because the scan returns a new list.
                ssidList = await Task.Run(() => wifiNetworkManager.getFlashAirSSIDList(this));
                adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, ssidList);

                listView.Adapter = adapter;
            };

            // 対象機械キャンセルのイベントハンドラ
            wifiDialog.GetButton((int)DialogButtonType.Neutral).Click += delegate (object sender, EventArgs e)
            {
                // The neutral button leaves the SSID list and opens the IP address dialog. The
                // negative button keeps its default behaviour and only closes the dialog.
                wifiDialog.Dismiss();
                DisplayLocalNetWorkDialog();
            };

            // A tapped SSID with a stored non-empty password connects at once. Otherwise the
            // password dialog asks for one. The SSID list is closed in both cases.
            listView.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                int position = e.Position;

                ListView view = e.Parent as ListView;

                ISharedPreferences sharedPreferences = GetSharedPreferences(NETWORK_PREFS_NAME, FileCreationMode.Private);

                string ssid = (string)view.GetItemAtPosition(position);
                // The "s" + SSID key is the one ExecuteConnectWifi writes after a successful
                // connection.
                string password = sharedPreferences.GetString("s" + ssid, "");

                // 保存されている情報がある場合にはそのまま接続処理に移る
                if (password != "")
                {
                    ExecuteConnectWifi(ssid, password);
                    wifiDialog.Dismiss();
                    return;
                }

                DisplayPasswordInputDialog(ssid);
                wifiDialog.Dismiss();
            };
        }

        public List<IDictionary<string, object>> ReadConnectHistoryDictionary()
        {
            return new StationModeData().ReadConnectHistoryDictionary(this);
        }

        private bool WriteConnectHistoryOneData(string ipAddr, string info)
        {
            return new StationModeData().WriteConnectHistoryOneData(this, ipAddr, info);
        }

        /// <summary>
        /// IP-address connection dialog. It lists past connections from StationModeData and
        /// pre-fills the edit box with the last address tried. Either the search button or a
        /// history row starts ExecuteConnectLocalNetwork.
        /// </summary>
        private void DisplayLocalNetWorkDialog()
        {
            List<IDictionary<string, object>> dictionaryList = ReadConnectHistoryDictionary();

            AlertDialog.Builder wifiSelectBuilder = new AlertDialog.Builder(this);
            View wifiSelectView = LayoutInflater.From(this).Inflate(Resource.Layout.localall_connect_view, null);

            ListView listView = wifiSelectView.FindViewById<ListView>(Resource.Id.listView);
            EditText ipAddrEditText = wifiSelectView.FindViewById<EditText>(Resource.Id.edittext_ipAddr);

            // The last attempt is written before each connection, even a failed one, so a mistyped
            // address shows up here again for correction.
            ReadLastTryConnectData(out string lastIpAddr, out string lastInfo);

            ipAddrEditText.Text = lastIpAddr;

            // Each history dictionary is shown as a two-line row: "ipAddr" in the first text view
            // and "info" in the second, so entries need both keys to fill both lines.
            listView.Adapter = new SimpleAdapter(this, dictionaryList, Android.Resource.Layout.SimpleListItem2, new string[] { "ipAddr", "info" }, new int[] { Android.Resource.Id.Text1, Android.Resource.Id.Text2 });

            // 検索アプリのビューをセット
            wifiSelectBuilder.SetView(wifiSelectView);

            // Placeholder listener, as in DisplayWifiListDialog. The neutral button is rewired
            // after Show so it can switch dialogs.
            wifiSelectBuilder.SetNegativeButton(Resource.String.button_cansel, (sender, e) =>
            {
                return;
            });

            wifiSelectBuilder.SetNeutralButton(Resource.String.button_targethands, (sender, e) =>
            {
                return;
            });

            // 接続先選択ダイアログ表示
            AlertDialog wifiDialog = wifiSelectBuilder.Show();

            // 自分のいるサブネットを含むで検索
            wifiSelectView.FindViewById<Button>(Resource.Id.button_localall_search).Click += async delegate (object sender, EventArgs e)
            {
                // The typed address is used as it stands, with empty info. The dialog closes only
                // after the connection attempt finishes, whatever the result.
                string ipAddr = ipAddrEditText.Text;

                await this.ExecuteConnectLocalNetwork(ipAddr, "");

                wifiDialog.Dismiss();
            };

            // Goes back to the SSID list, so the two dialogs can be toggled.
            wifiDialog.GetButton((int)DialogButtonType.Neutral).Click += delegate (object sender, EventArgs e)
            {
                DisplayWifiListDialog();

                wifiDialog.Dismiss();
            };

            listView.ItemClick += async delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                int position = e.Position;

                ListView view = e.Parent as ListView;
                // Rows hold the dictionaries from ReadConnectHistoryDictionary. A row without
                // "ipAddr" is ignored and the dialog stays open.
                IDictionary<string, object> dictionary = (IDictionary<string, object>)view.GetItemAtPosition(position);

                if (dictionary.TryGetValue("ipAddr", out object ipAddr))
                {
                    if (dictionary.TryGetValue("info", out object info) == false) info = "";

                    ipAddrEditText.Text = ipAddr as string;
                    // The chosen address is copied into the edit box and then read back from it,
                    // so both paths connect with the box's text.
                    await this.ExecuteConnectLocalNetwork(ipAddrEditText.Text, "");

                    wifiDialog.Dismiss();
                }
            };
        }

        /// <summary>
        /// ローカルネットワーク接続
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        private async Task ExecuteConnectLocalNetwork(string ipAddr, string info)
        {
            // Connects to an access point found by IP address. The address is recorded as the last
            // attempt before connecting. Only a successful attempt is added to the history. On
            // failure the error dialog reopens this same dialog when dismissed.
            WriteLastTryConnectData(ipAddr, info);

            CProcessingDialog connectingDialog = new CProcessingDialog(this);
            connectingDialog.SetMessage(GetString(Resource.String.processdialog_connectingwifi));
            connectingDialog.Show();

            // ネットワーク接続許可後バックグラウンド処理開始
            StationModeData data = new StationModeData();

            (bool result, string accessPointUrl) = await data.TryCreateAQXXXXUrl(ipAddr);

            // The returned tuple carries the access point URL used by FileListOperation. It is
            // only used when result is true.
            connectingDialog.Dismiss();

            // 成功したら
            if (result)
            {
                // On success the views are rebuilt before the file manager gets the new URL, and
                // the current directory is listed again.
                WriteConnectHistoryOneData(ipAddr, info);

                // ディレクトリ移動処理
                SetActivityLayout(m_currentLayout);

                m_fileListOperation.ResetFlashAirFileManager(accessPointUrl);

                m_fileListOperation.ExecuteChangeDir(m_fileListOperation.currentDir);

                // Marks the session as reached by IP address. ExecutePrepareUploadFile turns this
                // into isNeedConnectionChange = false for DropboxActivity.
                m_isStationMode = true;
                return;
            }
            // DisplayErrorMessage also switches to the error layout. Its return value lets this
            // method chain the retry dialog on dismissal.
            AlertDialog errorDialog = DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);

            errorDialog.DismissEvent += delegate (object sender, EventArgs e)
            {
                DisplayLocalNetWorkDialog();
            };
        }

        /// <summary>
        /// Thin wrappers over StationModeData. Each call creates a new instance, so no history
        /// state is held in this activity.
        /// </summary>
        private void WriteLastTryConnectData(string lastIpAddr, string lastInfo)
        {
            new StationModeData().WriteLastTryConnectData(this, lastIpAddr, lastInfo);
        }

        private void ReadLastTryConnectData(out string lastIpAddr, out string lastInfo)
        {
            new StationModeData().ReadLastTryConnectData(this, out lastIpAddr, out lastInfo);
        }

        /// <summary>
        /// パスワード入力ダイアログを表示する
        /// </summary>
        private void DisplayPasswordInputDialog(string ssid)
        {
            // Password prompt for an SSID that has no stored password. It cannot be dismissed by
            // tapping outside or pressing back. OK starts ExecuteConnectWifi with the typed text,
            // and Cancel returns to the SSID list.
            AlertDialog.Builder passwordBuilder = new AlertDialog.Builder(this);

            // Inflates password_input with the activity's linearlayout_password view as parent
            // when that view exists in the current layout.
            View passwordInputView = ((LayoutInflater)GetSystemService(LayoutInflaterService)).Inflate(Resource.Layout.password_input, (ViewGroup)FindViewById(Resource.Id.linearlayout_password));
            EditText editText = passwordInputView.FindViewById<EditText>(Resource.Id.edittext_password);
            editText.Hint = "password";
            editText.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
            passwordBuilder.SetMessage("SSID : " + ssid);
            passwordBuilder.SetTitle(GetString(Resource.String.dialog_passwordinput));
            passwordBuilder.SetView(passwordInputView);

            passwordBuilder.SetCancelable(false);

            passwordBuilder.SetPositiveButton(GetString(Resource.String.button_ok), (dialogSender, args) =>
            {
                ExecuteConnectWifi(ssid, editText.Text);
            });

            passwordBuilder.SetNegativeButton(GetString(Resource.String.button_cansel), (dialogSender, args) =>
            {
                DisplayWifiListDialog();
            });

            Android.App.AlertDialog alertDialog = passwordBuilder.Create();

            // 入力をしない限り戻れないように変更
            alertDialog.Show();

            // OK starts disabled because TextChanged fires only after typing. The handler below
            // keeps it disabled below 8 characters: 7 characters leave it off and 8 turn it on.
            // Deleting back to 7 disables it again.
            Button positiveButton = alertDialog.GetButton((int)DialogButtonType.Positive);
            positiveButton.Enabled = false;
            editText.TextChanged += (sender, e) =>
            {
                if (editText.Text.Length < 8)
                {
                    positiveButton.Enabled = false;
                    return;
                }
                positiveButton.Enabled = true;
            };
        }

        /// <summary>
        /// ssid : boolのディクショナリを見て接続履歴のあるssidを一つ返す。なければ空文字
        /// </summary>
        /// <returns></returns>
        private async Task<string> SearchNetworkHistory()
        {
            // Scans the visible SSIDs and returns the first one, in scan order, whose "b" flag is
            // true. It returns "" when the scan finds none or none is marked.
            WifiNetworkManager wifiNetworkManager = new WifiNetworkManager();

            List<string> ssidList = await Task.Run(() => wifiNetworkManager.getFlashAirSSIDList(this));

            string ssid = "";
            ISharedPreferences sharedPreferences = GetSharedPreferences(NETWORK_PREFS_NAME, FileCreationMode.Private);

            foreach (string s in ssidList)
            {
                if (sharedPreferences.GetBoolean("b" + s, false))
                {
                    ssid = s;
                    break;
                }
            }
            return ssid;
        }

        /// <summary>
        /// Wifi接続
        /// </summary>
        /// <param name="ssid"></param>
        /// <param name="password"></param>
        private async void ExecuteConnectWifi(string ssid, string password)
        {
            // Connects to an SSID, then confirms the access point URL through the shared
            // m_wifiNetworkManager. Both must succeed. Success stores the flag and password and
            // lists files. Failure drops only the stored password, shows the error and reopens the
            // SSID list on dismissal.
            WifiNetworkManager wifiNetworkManager = new WifiNetworkManager();

            bool isConnected = false;

            CProcessingDialog connectingDialog = new CProcessingDialog(this);
            connectingDialog.SetMessage(GetString(Resource.String.processdialog_connectingwifi));
            connectingDialog.Show();

            isConnected = await Task.Run(() => { return wifiNetworkManager.connectWiFi(this, ssid, password); });

            // 接続先との通信チェック
            string accessPointUrl = "";
            // The URL check runs even if connectWiFi failed, so the processing dialog stays up for
            // both steps.
            bool isSuccessUrlConvert = await Task.Run(() => m_wifiNetworkManager.GetAccessPointUrl(this, ref accessPointUrl, true));
            connectingDialog.Dismiss();

            ISharedPreferences sharedPreferences = GetSharedPreferences(NETWORK_PREFS_NAME, FileCreationMode.Private);
            ISharedPreferencesEditor sharedPreferencesEditor = sharedPreferences.Edit();

            if (isConnected && isSuccessUrlConvert)
            {
                // Commit writes synchronously. The flag lets SearchNetworkHistory pick this SSID
                // at the next start, and the password lets the list reconnect without a prompt.
                sharedPreferencesEditor.PutBoolean("b" + ssid, true);
                sharedPreferencesEditor.PutString("s" + ssid, password);
                sharedPreferencesEditor.Commit();

                // ディレクトリ移動処理
                SetActivityLayout(m_currentLayout);

                m_fileListOperation.ResetFlashAirFileManager(accessPointUrl);

                m_fileListOperation.ExecuteChangeDir(m_fileListOperation.currentDir);

                // Marks the session as a direct Wi-Fi connection, so DropboxActivity is told a
                // connection change is needed.
                m_isStationMode = false;
                return;
            }
            // Only the password key is removed. The "b" flag from an earlier success stays, so
            // SearchNetworkHistory can still select this SSID.
            sharedPreferencesEditor.Remove("s" + ssid);
            sharedPreferencesEditor.Commit();
            AlertDialog errorDialog = DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);

            errorDialog.DismissEvent += delegate (object sender, EventArgs e)
            {
                DisplayWifiListDialog();
            };
        }

        /// <summary>
        /// Opens SettingActivity with the device's network settings. It requires the connected
        /// device type to be FLASH_AIR, a successful URL check and a BSSID vendor listed in
        /// BSSID_VENDOR_TOSHIBA. Failing any of these shows the same network error dialog.
        /// </summary>
        private async void StartSettingActivity()
        {
            bool IsSuccess = true;

            // 機種がFlashAirの場合のみ
            if (m_fileListOperation.ConnectedDevice != FileListOperation.CONNECTED_DEVICE.FLASH_AIR)
            {
                IsSuccess = false;
            }
            else
            {
                // The processing dialog is shown only on the FLASH_AIR branch and is dismissed
                // there after either outcome.
                CProcessingDialog dialog = new CProcessingDialog(this);
                dialog.SetMessage(GetString(Resource.String.dialog_flashair_connect));
                dialog.Show();

                string accessPointUrl = "";
                // IsSuccess is reused: it is false when the URL check fails, and set to false
                // again further down when the vendor does not match.
                IsSuccess = await Task.Run(() => m_wifiNetworkManager.GetAccessPointUrl(this, ref accessPointUrl, true));

                if (IsSuccess)
                {
                    // 通信モジュールが東芝以外使用不可
                    string bssidVendor = m_wifiNetworkManager.GetNetworkVendor(this);
                    // When the vendor does not match, the error dialog below is shown.
                    if (WifiNetworkManager.BSSID_VENDOR_TOSHIBA.Contains(bssidVendor.ToUpper()))
                    {
                        // Reads the SSID, password and device timeout from the FlashAirClient
                        // command object and passes them to SettingActivity as the extras "ssid",
                        // "password" and "timeout".
                        FlashAir flashAirClass = new FlashAirClient.FlashAir();

                        string networkSSID = flashAirClass.Command.NetworkSSID;
                        string networkPassword = flashAirClass.Command.NetworkPassword;
                        TimeSpan deviceTimeout = flashAirClass.Command.DeviceTimeout;

                        Intent intent = new Intent(this, typeof(SettingActivity));

                        intent.PutExtra("ssid", networkSSID);
                        intent.PutExtra("password", networkPassword);
                        // The timeout is sent as whole milliseconds: a 30-second TimeSpan becomes
                        // 30000. Any fraction below one millisecond is cut off by the int cast.
                        intent.PutExtra("timeout", (int)deviceTimeout.TotalMilliseconds);

                        StartActivity(intent);
                    }
                    else
                    {
                        IsSuccess = false;
                    }
                }
                dialog.Dismiss();
            }

            // The error is built here rather than through DisplayErrorMessage, so the current file
            // list layout stays in place.
            if (IsSuccess == false)
            {
                AlertDialog.Builder errorDialogBuilder = new AlertDialog.Builder(this);

                errorDialogBuilder.SetTitle(GetString(Resource.String.dialog_common_error_title));
                errorDialogBuilder.SetMessage(GetString(Resource.String.dialog_network_not_connected));

                errorDialogBuilder.SetPositiveButton(GetString(Resource.String.button_ok), (sender, e) =>
                {
                    return;
                });

                AlertDialog errorDialog = errorDialogBuilder.Create();

                errorDialog.Show();
            }
        }

        /// <summary>
        /// Item IDs shared by the options menu and the selection action mode. OnOptionsItemSelected
        /// and OnActionItemClicked switch on these same numbers.
        /// </summary>
        enum AC_MENU
        {
            reload = 1,
            change = 2,
            change_network = 3,
            internal_storage = 4,
            dropbox = 5,
            settings = 6,
            all_select = 7,
            all_deselect = 8,
            init = 9
        };

        /// <summary>
        /// アクティビティレイアウト列挙
        /// </summary>
        public enum ACTIVITY_LAYOUT
        {
            /// <summary>
            /// SetActivityLayout handles FILELIST and THUMBNAIL. Any other value only clears the
            /// insert area and still gets stored as the current layout.
            /// </summary>
            FILELIST,
            THUMBNAIL,
            LAYOUT_MAX
        }

        /// <summary>
        /// サブメニューレイアウト列挙
        /// </summary>
        public enum SUBMENU_LAYOUT
        {
            /// <summary>
            /// NORMAL inflates sub_menu. SELECT_MODE inflates sub_menu2 and binds the three
            /// transport buttons.
            /// </summary>
            NORMAL,
            SELECT_MODE,
        }

        /// <summary>
        /// エラーメッセージ表示用な
        /// </summary>
        public enum ERROR_TYPE
        {
            /// <summary>
            /// Each value picks the title and message of the dialog built by DisplayErrorMessage.
            /// Only CONNECTION_ERROR also changes the screen layout.
            /// </summary>
            CONNECTION_ERROR,
            FILE_SAVE_ERROR,
            INCOMPATIBLE_SORFORMAT_ERROR
        }

        /// <summary>
        /// アクティビティのレイアウト設定
        /// </summary>
        private void SetActivityLayout(ACTIVITY_LAYOUT layout)
        {
            // SetContentView replaces every view, so pathText must be rebound and a new adapter
            // given to FileListOperation each time. Callers here run this before ExecuteChangeDir,
            // so the listing fills the fresh views.
            this.SetContentView(Resource.Layout.main);
            m_fileListOperation.pathText = FindViewById<TextView>(Resource.Id.PathText);

            LayoutInflater layoutInflater = (LayoutInflater)this.GetSystemService(Context.LayoutInflaterService);

            LinearLayout insertLayout = FindViewById<LinearLayout>(Resource.Id.insertarea_main);

            // Clears any views already in the insert area before the chosen layout is inflated.
            insertLayout.RemoveAllViews();

            switch (layout)
            {
                case ACTIVITY_LAYOUT.FILELIST:
                    {
                        layoutInflater.Inflate(Resource.Layout.file_list, insertLayout);

                        m_fileListOperation.ChangeDisplayMode(new CListViewAdapter(this));

                        break;
                    }
                case ACTIVITY_LAYOUT.THUMBNAIL:
                    {
                        layoutInflater.Inflate(Resource.Layout.file_thumbnailview, insertLayout);

                        m_fileListOperation.ChangeDisplayMode(new CThumbnailAdapter(this));

                        break;
                    }
            }
            // Stored so that Reload, the connect methods and the permission callback rebuild the
            // same layout.
            m_currentLayout = layout;
        }

        public void SetErrorLayout()
        {
            // An active selection mode is finished first, because its menu acts on a file list
            // that is about to disappear. OnDestroyActionMode then clears m_mode.
            if(m_mode != null)
            {
                m_mode.Finish();
            }
            // Replaces the whole content with the toolbar layout. The only action left is the
            // button that opens the SSID list.
            SetContentView(Resource.Layout.toolbar);

            FindViewById<TextView>(Resource.Id.toolbar_title).Text = GetString(Resource.String.toolbar_wifisetting);

            Button reloadButton = FindViewById<Button>(Resource.Id.reload_button);

            reloadButton.Text = GetString(Resource.String.button_wifisetting);
            // A new button is inflated on each call, so handlers do not pile up on one view.
            reloadButton.Click += delegate (object sender, EventArgs e)
            {
                DisplayWifiListDialog();
            };
        }

        /// <summary>
        /// サブメニューのビューアップデート
        /// </summary>
        /// <param name="layout"></param>
        public void SetSubMenuLayout(SUBMENU_LAYOUT layout)
        {
            // Both cases clear the insert area first, so only one submenu is shown at a time.
            // Buttons from sub_menu2 are freshly inflated, so their handlers are attached anew
            // each time.
            LayoutInflater layoutInflater = (LayoutInflater)this.GetSystemService(Context.LayoutInflaterService);

            LinearLayout insertLayout = FindViewById<LinearLayout>(Resource.Id.insertarea_submenu);

            insertLayout.RemoveAllViews();

            switch (layout)
            {
                case SUBMENU_LAYOUT.NORMAL:
                    {
                        layoutInflater.Inflate(Resource.Layout.sub_menu, insertLayout);

                        break;
                    }
                case SUBMENU_LAYOUT.SELECT_MODE:
                    {
                        layoutInflater.Inflate(Resource.Layout.sub_menu2, insertLayout);

                        // These fields are assigned only in this branch.
                        // ChangeTransportButtonState relies on SELECT_MODE having been applied at
                        // least once.
                        m_downloadButton = FindViewById<Button>(Resource.Id.download_button);
                        m_uploadButton = FindViewById<Button>(Resource.Id.upload_button);
                        m_mailButton = FindViewById<Button>(Resource.Id.mail_button);

                        m_downloadButton.Text = GetString(Resource.String.button_download);

                        m_downloadButton.Click += delegate (object sender, EventArgs e)
                        {
                            // The download button sends the selected names and the current remote
                            // directory to InternalStorageActivity, which does the copy there.
                            List<string> fileList = m_fileListOperation.MakeTransportFileList();

                            Intent intent = new Intent(this, typeof(InternalStorageActivity));

                            intent.PutExtra("currentDir", m_fileListOperation.currentDir);
                            intent.PutStringArrayListExtra("fileList", fileList);

                            StartActivity(intent);
                        };

                        m_uploadButton.Text = GetString(Resource.String.button_upload);
                        m_uploadButton.Click += delegate (object sender, EventArgs e)
                        {
                            // The upload path first copies files into local temp storage, as does
                            // the mail path below.
                            ExecutePrepareUploadFile();

                            return;
                        };

                        m_mailButton.Text = GetString(Resource.String.button_mail_atatchment);
                        m_mailButton.Click += delegate (object sender, EventArgs e)
                        {
                            ExecutePrepareAtatchmentFiles();
                        };
                        break;
                    }
            }
        }
        
        public void ChangeTransportButtonState(bool enable)
        {
            // Enables or disables the three transport buttons together.
            m_downloadButton.Enabled = enable;
            m_uploadButton.Enabled = enable;
            m_mailButton.Enabled = enable;
        }

        /// <summary>
        /// アップロード前の準備
        /// </summary>
        private async void ExecutePrepareUploadFile()
        {
            // Prepares an upload. It builds the tree of selected remote entries, then copies each
            // entry into the external temp folder, keeping paths relative to currentDir. After all
            // copies succeed it starts DropboxActivity for a result. A failed URL check or tree
            // build shows a connection error; a failed copy shows a save error.
            List<string> fileList = m_fileListOperation.MakeTransportFileList();

            CProcessingDialog fileCheckDialog = new CProcessingDialog(this);
            fileCheckDialog.SetMessage(GetString(Resource.String.processdialog_filecheck));
            fileCheckDialog.Show();

            CFileTransfer fileTransfer = new CFileTransfer();

            List<FileInfomation> fileTree = null;

            string accessPointUrl = "";
            bool result = await Task.Run(() => m_wifiNetworkManager.GetAccessPointUrl(this, ref accessPointUrl, true));
            if (result)
            {
                try
                {
                    // Exceptions from CreateFileTree leave fileTree null, which sends the flow to
                    // the connection error branch below.
                    fileTree = await Task.Run(() => fileTransfer.CreateFileTree(new FlashAirAccessor(accessPointUrl), m_fileListOperation.currentDir, fileList));
                }
                catch (Exception err)
                {
                }
            }

            fileCheckDialog.Dismiss();
            if (fileTree != null)
            {
                CProgressDialog dialog = new CProgressDialog(this);
                // The progress bar counts one step per tree entry, directories included.
                dialog.SetProgressCount(0, fileTree.Count);
                dialog.Show();

                string tempDir = this.GetExternalFilesDir(EXTERNAL_TEMP_DIR_NAME).ToString();

                string storagePath = "";

                List<FileInfomation> destFileTree = new List<FileInfomation>();

                foreach (var info in fileTree)
                {
                    FileInfomation destFileInfo = new FileInfomation();

                    string curPath = "";
                    // With an empty currentDir the full remote path is kept. Otherwise the
                    // currentDir prefix is removed by length.
                    if (m_fileListOperation.currentDir != "")
                    {
                        // The current directory prefix is stripped so the temp copy mirrors paths
                        // relative to it.
                        curPath = info.path.Substring(m_fileListOperation.currentDir.Length);
                    }
                    else
                    {
                        curPath = info.path;
                    }

                    // Keeps the part before the last slash. For currentDir "/DCIM" and info.path
                    // "/DCIM/A/B", curPath is "/A/B", path is "/A", and the entry is saved under
                    // tempDir + "/A".
                    string path = curPath.Substring(0, curPath.LastIndexOf('/'));

                    storagePath = tempDir + path;

                    destFileInfo.isDir = info.isDir;
                    destFileInfo.path = storagePath;
                    destFileInfo.name = info.name;

                    destFileTree.Add(destFileInfo);

                    dialog.SetFileName(info.name);

                    // Each entry opens a new FlashAirAccessor on the same URL. The lambda captures
                    // storagePath, which is set just before the await.
                    result = await Task.Run(() => fileTransfer.ExecuteSaveFile(new FlashAirAccessor(accessPointUrl), new DeviceFileAccessor(), storagePath, info));
                    // The first failed copy stops the loop. The progress bar then stays at the
                    // count of copies that succeeded, and result stays false for the check below.
                    if (result == false)
                    {
                        break;
                    }
                    dialog.AddProgressCount();
                }
                dialog.Dismiss();

                if (result)
                {
                    Intent intent = new Intent(this, typeof(DropboxActivity));

                    // DropboxActivity gets the temp folder as currentDir, together with the
                    // original selected names, which matches the layout the loop mirrored there.
                    intent.PutExtra("currentDir", this.GetExternalFilesDir(EXTERNAL_TEMP_DIR_NAME).ToString());

                    intent.PutStringArrayListExtra("fileList", fileList);

                    intent.PutExtra("isNeedConnectionChange", !m_isStationMode);

                    // DROPBOX_REQUEST makes OnActivityResult reconnect when the activity returns
                    // Ok.
                    StartActivityForResult(intent, DROPBOX_REQUEST);
                }
                else
                {
                    DisplayErrorMessage(ERROR_TYPE.FILE_SAVE_ERROR);
                }
            }
            else
            {
                DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);
            }
        }

        /// <summary>
        /// Same copy loop as ExecutePrepareUploadFile, but the target is a "mail" subfolder of the
        /// temp folder. The copies are then handed to CreateAtatchmentFiles to become a single
        /// attachment.
        /// </summary>
        private async void ExecutePrepareAtatchmentFiles()
        {
            List<string> fileList = m_fileListOperation.MakeTransportFileList();

            CProcessingDialog fileCheckDialog = new CProcessingDialog(this);
            fileCheckDialog.SetMessage(GetString(Resource.String.processdialog_filecheck));
            fileCheckDialog.Show();

            CFileTransfer fileTransfer = new CFileTransfer();

            List<FileInfomation> fileTree = null;

            string accessPointUrl = "";
            bool result = await Task.Run(() => m_wifiNetworkManager.GetAccessPointUrl(this, ref accessPointUrl, true));

            if (result)
            {
                try
                {
                    fileTree = await Task.Run(() => fileTransfer.CreateFileTree(new FlashAirAccessor(accessPointUrl), m_fileListOperation.currentDir, fileList));
                }
                catch (Exception err)
                {
                }
            }

            fileCheckDialog.Dismiss();
            if (fileTree != null)
            {
                CProgressDialog dialog = new CProgressDialog(this);
                dialog.SetProgressCount(0, fileTree.Count);
                dialog.Show();

                DeviceFileAccessor accessor = new DeviceFileAccessor();

                string mailDirName = "mail";

                string tempDir = this.GetExternalFilesDir(EXTERNAL_TEMP_DIR_NAME).ToString();

                string storagePath = "";

                // Deleting and recreating the mail folder empties it before this run's files are
                // saved into it, so earlier copies do not mix in.
                await Task.Run(() => accessor.deleteFolder(tempDir + "/" + mailDirName));
                await Task.Run(() => accessor.makeFolder(tempDir, mailDirName));

                // From here tempDir points at the mail subfolder. Both the saved paths and the
                // folder passed on to CreateAtatchmentFiles use it.
                tempDir = tempDir + "/" + mailDirName;

                List<FileInfomation> destFileTree = new List<FileInfomation>();

                foreach (var info in fileTree)
                {
                    FileInfomation destFileInfo = new FileInfomation();

                    string curPath = "";
                    if (m_fileListOperation.currentDir != "")
                    {
                        curPath = info.path.Substring(m_fileListOperation.currentDir.Length);
                    }
                    else
                    {
                        curPath = info.path;
                    }

                    string path = curPath.Substring(0, curPath.LastIndexOf('/'));

                    storagePath = tempDir + path;

                    destFileInfo.isDir = info.isDir;
                    destFileInfo.path = storagePath;
                    destFileInfo.name = info.name;

                    destFileTree.Add(destFileInfo);

                    dialog.SetFileName(info.name);

                    result = await Task.Run(() => fileTransfer.ExecuteSaveFile(new FlashAirAccessor(accessPointUrl), new DeviceFileAccessor(), storagePath, info));
                    if (result == false)
                    {
                        break;
                    }

                    dialog.AddProgressCount();
                }
                dialog.Dismiss();

                if (result)
                {
                    // Receives the rewritten local entries, not the remote ones, so it can find
                    // the saved file by its new path.
                    CreateAtatchmentFiles(destFileTree, tempDir);
                }
                else
                {
                    DisplayErrorMessage(ERROR_TYPE.FILE_SAVE_ERROR);
                }
            }
            else
            {
                DisplayErrorMessage(ERROR_TYPE.CONNECTION_ERROR);
            }
        }

        private async void CreateAtatchmentFiles(List<FileInfomation> fileTree, string tempDir)
        {
            // Picks one attachment and opens a mail chooser with it. A single plain file is
            // attached directly. Any other tree, such as one directory, several entries or an
            // empty list, is zipped from tempDir into the external temp folder.
            string externalTempFileDir = this.GetExternalFilesDir(EXTERNAL_TEMP_DIR_NAME).ToString();

            string atatchmentFilePath = "";
            if (fileTree.Count != 1)
            {
                atatchmentFilePath = await Task.Run(() => m_fileListOperation.CreateZipFile(tempDir, externalTempFileDir));
            }
            else
            {
                if (fileTree[0].isDir)
                {
                    atatchmentFilePath = await Task.Run(() => m_fileListOperation.CreateZipFile(tempDir, externalTempFileDir));
                }
                else
                {
                    // A single file is found by joining its saved folder and its name, for example
                    // tempDir + "/A" and "x.sor".
                    atatchmentFilePath = Path.Combine(fileTree[0].path, fileTree[0].name);
                }
            }

            // メール送信インテントの作成
            Intent mailSendIntent = new Intent();

            // ACTION_SEND : メール送信
            mailSendIntent.SetAction(Intent.ActionSend);

            // 送信メール形式（MIMEタイプ+MIMEサブタイプ）
            mailSendIntent.SetType("message/rfc822");

            // 送信先アドレス
            mailSendIntent.PutExtra(Intent.ExtraEmail, "");

            // 添付ファイル
            mailSendIntent.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(this, this.PackageName + ".fileprovider", new Java.IO.File(atatchmentFilePath)));

            // The file goes out as a content URI from FileProvider. The authority PackageName +
            // ".fileprovider" has to match a provider declared for the app. Request code 0 is
            // ignored by OnActivityResult.
            StartActivityForResult(mailSendIntent, 0);
        }

        /// <summary>
        /// デバイスの画面回転
        /// </summary>
        /// <param name="newConfig"></param>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Reached instead of recreation thanks to ConfigurationChanges. FileListOperation
            // receives the activity so it can adjust its views for the new orientation.
            m_fileListOperation.onScreenRotation(this);
        }

        /// <summary>
        /// Returning false tells the framework the menu was not changed. The items are added once
        /// in OnCreateActionMode.
        /// </summary>
        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            // メニュー構築のたびに呼ばれる。trueを返せばOS側でonCreateActionModeイベントが呼ばれ、最初の一回のみメニュー生成処理が行われる。
            return false;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            // Select all and deselect all use AC_MENU IDs 7 and 8, which OnActionItemClicked maps
            // to ChangeAllCheckbox.
            IMenuItem selectAllItem = menu.Add(0, (int)AC_MENU.all_select, 1, GetString(Resource.String.ac_button_selectall));
            selectAllItem.SetShowAsAction(ShowAsAction.IfRoom);
            selectAllItem.SetIcon(Resource.Drawable.ic_action_selected_all);
            IMenuItem deselectAllItem = menu.Add(0, (int)AC_MENU.all_deselect, 2, GetString(Resource.String.ac_button_deselectall));
            deselectAllItem.SetShowAsAction(ShowAsAction.IfRoom);
            deselectAllItem.SetIcon(Resource.Drawable.ic_action_deselect_all);

            // Kept so that SetErrorLayout can finish the mode. Returning true lets the mode start.
            m_mode = mode;

            return true;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case (int)AC_MENU.all_select:
                    m_fileListOperation.ChangeAllCheckbox(true);
                    break;
                case (int)AC_MENU.all_deselect:
                    m_fileListOperation.ChangeAllCheckbox(false);
                    break;
            }
            return false;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            // Clears the stored mode and lets FileListOperation leave selection mode. This also
            // runs when SetErrorLayout finishes the mode.
            m_mode = null;
            m_fileListOperation.EndActionMode();
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back moves up one remote directory when UpDir reports that it could. At the top
            // level the default Back handling runs.
            if(keyCode == Keycode.Back)
            {
                if (m_fileListOperation.UpDir())
                {
                    return true;
                }
            }
            return base.OnKeyDown(keyCode, e);
        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            IMenuItem item;

            // Reload and change layout are shown on the bar when there is room. Change network,
            // internal storage and settings always stay in the overflow menu.
            item = menu.Add(0, (int)AC_MENU.reload, 1, GetString(Resource.String.button_relode));
            item.SetShowAsAction(ShowAsAction.IfRoom);
            item.SetIcon(Resource.Drawable.ic_action_reload);

            item = menu.Add(0, (int)AC_MENU.change, 2, GetString(Resource.String.button_changelayout));
            item.SetShowAsAction(ShowAsAction.IfRoom);

            // The icon follows the same parity as ChangeDisplayMode. A count of 1 means thumbnails
            // are shown and the rows icon appears; 0 or 2 means the file list, with the list icon.
            if (m_activityChangeCount % 2 == 1)
            {
                item.SetIcon(Resource.Drawable.ic_action_rows);
            }
            else
            {
                item.SetIcon(Resource.Drawable.ic_action_listview);
            }

            item = menu.Add(0, (int)AC_MENU.change_network, 3, GetString(Resource.String.button_changenetwork));
            item.SetShowAsAction(ShowAsAction.Never);

            item = menu.Add(0, (int)AC_MENU.internal_storage, 4, GetString(Resource.String.button_interinalstorage));
            item.SetShowAsAction(ShowAsAction.Never);
            item.SetIcon(Resource.Drawable.ic_action_folder);

            item = menu.Add(0, (int)AC_MENU.settings, 6, GetString(Resource.String.button_settings));
            item.SetShowAsAction(ShowAsAction.Never);
            item.SetIcon(Resource.Drawable.ic_action_settings);

            return true;
        }

        /// <summary>
        /// Rebuilds the current layout and lists currentDir again after a URL check. A failed check
        /// only closes the processing dialog and shows no error.
        /// </summary>
        private async void Reload()
        {
            CProcessingDialog connectingDialog = new CProcessingDialog(this);
            connectingDialog.SetMessage(GetString(Resource.String.dialog_flashair_connect));
            connectingDialog.Show();

            string accessPointUrl = "";
            bool isConnected = await Task.Run(() => m_wifiNetworkManager.GetAccessPointUrl(this, ref accessPointUrl, true));

            connectingDialog.Dismiss();
            if (isConnected)
            {
                SetActivityLayout(m_currentLayout);

                m_fileListOperation.ResetFlashAirFileManager(accessPointUrl);

                m_fileListOperation.ExecuteChangeDir(m_fileListOperation.currentDir);
            }
        }

        /// <summary>
        /// Switches between the list and thumbnail layouts. The change happens only after a
        /// successful URL check, so a failed check leaves both the counter and the layout as they
        /// were.
        /// </summary>
        private async void ChangeDisplayMode()
        {
            CProcessingDialog connectingDialog = new CProcessingDialog(this);
            connectingDialog.SetMessage(GetString(Resource.String.dialog_flashair_connect));
            connectingDialog.Show();

            string accessPointUrl = "";
            bool isConnected = await Task.Run(() => m_wifiNetworkManager.GetAccessPointUrl(this, ref accessPointUrl, true));

            connectingDialog.Dismiss();

            if (isConnected)
            {
                m_activityChangeCount++;
                // Parity picks the layout. The first switch takes the count from 0 to 1 and shows
                // thumbnails; the next takes it to 2 and returns to the list.
                if (m_activityChangeCount % 2 == 1)
                {
                    SetActivityLayout(ACTIVITY_LAYOUT.THUMBNAIL);
                }
                else
                {
                    SetActivityLayout(ACTIVITY_LAYOUT.FILELIST);
                }

                // The listing reloads into the new adapter. InvalidateOptionsMenu then rebuilds
                // the menu so the icon matches the new count.
                m_fileListOperation.ExecuteChangeDir(m_fileListOperation.currentDir);

                // OnCreateOptionsMenu()を呼ぶ
                InvalidateOptionsMenu();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Each handled item starts its action, and the base implementation is still called
            // afterwards. Items not listed here, such as dropbox and init, reach only the base
            // call.
            switch (item.ItemId)
            {
                case (int)AC_MENU.reload:
                    {
                        Reload();

                        break;
                    }
                case (int)AC_MENU.change:
                    {
                        ChangeDisplayMode();

                        break;
                    }
                case (int)AC_MENU.change_network:
                    {
                        DisplayWifiListDialog();

                        break;
                    }
                case (int)AC_MENU.internal_storage:
                    {
                        // Opens InternalStorageActivity with no extras, unlike the download
                        // button, which passes currentDir and fileList.
                        StartActivity(new Intent(this, typeof(InternalStorageActivity)));

                        break;
                    }
                case (int)AC_MENU.settings:
                    {
                        StartSettingActivity();

                        break;
                    }
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Builds and shows an error dialog and returns it so callers can hook DismissEvent. A
        /// value outside the three cases returns null.
        /// </summary>
        public AlertDialog DisplayErrorMessage(ERROR_TYPE errorType)
        {
            AlertDialog errorDialog = null;

            switch (errorType)
            {
                case ERROR_TYPE.CONNECTION_ERROR:
                    {
                        // A connection error also swaps the screen to the toolbar layout, so the
                        // file list is gone until a later connection rebuilds it.
                        SetErrorLayout();

                        AlertDialog.Builder errorDialogBuilder = new AlertDialog.Builder(this);

                        errorDialogBuilder.SetTitle(GetString(Resource.String.dialog_common_error_title));
                        errorDialogBuilder.SetMessage(GetString(Resource.String.dialog_network_not_connected));

                        errorDialogBuilder.SetPositiveButton(GetString(Resource.String.button_ok), (sender, e) =>
                        {
                            return;
                        });

                        errorDialog = errorDialogBuilder.Create();

                        errorDialog.Show();

                        break;
                    }
                case ERROR_TYPE.FILE_SAVE_ERROR:
                    {
                        AlertDialog.Builder errorDialogBuilder = new AlertDialog.Builder(this);

                        errorDialogBuilder.SetTitle(GetString(Resource.String.dialog_common_error_title));
                        errorDialogBuilder.SetMessage(GetString(Resource.String.savingErrorMsg));

                        errorDialogBuilder.SetPositiveButton(GetString(Resource.String.button_ok), (sender, e) =>
                        {
                            return;
                        });

                        errorDialog = errorDialogBuilder.Create();

                        errorDialog.Show();

                        break;
                    }

                case ERROR_TYPE.INCOMPATIBLE_SORFORMAT_ERROR:
                    {
                        AlertDialog.Builder errorDialogBuilder = new AlertDialog.Builder(this);

                        errorDialogBuilder.SetTitle(GetString(Resource.String.dialog_common_sorformat_error_title));
                        errorDialogBuilder.SetMessage(GetString(Resource.String.dialog_common_sorformat_error_message));

                        errorDialogBuilder.SetPositiveButton(GetString(Resource.String.button_ok), (sender, e) =>
                        {
                            return;
                        });

                        errorDialog = errorDialogBuilder.Create();

                        errorDialog.Show();
                        break;
                    }
            }
            // The dialog is already shown, so a DismissEvent handler attached by the caller fires
            // when the user closes it.
            return errorDialog;
        }
    }
}
