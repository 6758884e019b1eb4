#pragma warning disable 1591
// Generated from the app's resources (Resources/**)
// Resource identifiers of the app, as Xamarin.Android generates them from the files under
// Resources/ (drawable, layout, values/strings.xml, values/styles.xml, xml, and the
// android:id="@+id/..." of the layouts); names with dots become underscores.

namespace OTDR_Data_Transporter.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Attribute
		{
			private Attribute()
			{
			}
		}

		public partial class Drawable
		{
			public const int Information_Button_Analysis = 0x7f020000;
			public const int Information_Button_EventList = 0x7f020001;
			public const int background = 0x7f020002;
			public const int event_type_none = 0x7f020003;
			public const int event_type_reflected = 0x7f020004;
			public const int event_type_splice_minus = 0x7f020005;
			public const int event_type_splice_plus = 0x7f020006;
			public const int event_type_splitter = 0x7f020007;
			public const int factory = 0x7f020008;
			public const int file = 0x7f020009;
			public const int file_pdf = 0x7f02000a;
			public const int file_picture = 0x7f02000b;
			public const int file_sor = 0x7f02000c;
			public const int folder = 0x7f02000d;
			public const int general_file = 0x7f02000e;
			public const int ic_action_deselect_all = 0x7f02000f;
			public const int ic_action_folder = 0x7f020010;
			public const int ic_action_listview = 0x7f020011;
			public const int ic_action_reload = 0x7f020012;
			public const int ic_action_rows = 0x7f020013;
			public const int ic_action_selected_all = 0x7f020014;
			public const int ic_action_settings = 0x7f020015;
			public const int ic_launcher = 0x7f020016;
			public const int icon_downloadbox = 0x7f020017;
			public const int icon_pdf = 0x7f020018;
			public const int icon_waveform = 0x7f020019;
			public const int jpg = 0x7f02001a;
			public const int reload = 0x7f02001b;

			private Drawable()
			{
			}
		}

		public partial class Id
		{
			public const int PasswordEditText = 0x7f060000;
			public const int PathText = 0x7f060001;
			public const int RriverName = 0x7f060002;
			public const int addFolderButton = 0x7f060003;
			public const int analysisButton = 0x7f060004;
			public const int button_localall_search = 0x7f060005;
			public const int checkbox = 0x7f060006;
			public const int dialog_edittext_container = 0x7f060007;
			public const int dialog_edittext_inputbox = 0x7f060008;
			public const int dialog_processing_message = 0x7f060009;
			public const int download_button = 0x7f06000a;
			public const int editText = 0x7f06000b;
			public const int edittext_ipAddr = 0x7f06000c;
			public const int edittext_password = 0x7f06000d;
			public const int errorMsg = 0x7f06000e;
			public const int eventListButton = 0x7f06000f;
			public const int eventListView = 0x7f060010;
			public const int event_listview_item_cumulate_loss = 0x7f060011;
			public const int event_listview_item_distance = 0x7f060012;
			public const int event_listview_item_event_no = 0x7f060013;
			public const int event_listview_item_event_type = 0x7f060014;
			public const int event_listview_item_ior = 0x7f060015;
			public const int event_listview_item_return_loss = 0x7f060016;
			public const int event_listview_item_splice_loss = 0x7f060017;
			public const int event_listview_item_unit_loss = 0x7f060018;
			public const int fileNameTextView = 0x7f060019;
			public const int file_list = 0x7f06001a;
			public const int filelistview = 0x7f06001b;
			public const int headerView = 0x7f06001c;
			public const int iconImageView = 0x7f06001d;
			public const int informationArea = 0x7f06001e;
			public const int insertarea_main = 0x7f06001f;
			public const int insertarea_submenu = 0x7f060020;
			public const int layout_root = 0x7f060021;
			public const int linearlayout_password = 0x7f060022;
			public const int listView = 0x7f060023;
			public const int mail_button = 0x7f060024;
			public const int make_folder = 0x7f060025;
			public const int marker1Button = 0x7f060026;
			public const int marker2Button = 0x7f060027;
			public const int markerDelButton = 0x7f060028;
			public const int path = 0x7f060029;
			public const int pathText = 0x7f06002a;
			public const int progress_dialog_count = 0x7f06002b;
			public const int progress_dialog_percent = 0x7f06002c;
			public const int progress_dialog_processing_file = 0x7f06002d;
			public const int progress_dialog_progress_bar = 0x7f06002e;
			public const int pulseWidthTextView = 0x7f06002f;
			public const int rangeDistanceTextView = 0x7f060030;
			public const int reload_button = 0x7f060031;
			public const int save_file = 0x7f060032;
			public const int sendFileButton = 0x7f060033;
			public const int settingActivity_done_button = 0x7f060034;
			public const int settingActivity_password_inputbox = 0x7f060035;
			public const int settingActivity_password_text = 0x7f060036;
			public const int settingActivity_ssid_inputbox = 0x7f060037;
			public const int settingActivity_ssid_text = 0x7f060038;
			public const int settingActivity_timeout_spinner = 0x7f060039;
			public const int settingActivity_timeout_text = 0x7f06003a;
			public const int signInBtn = 0x7f06003b;
			public const int simpleListview_container = 0x7f06003c;
			public const int simpleListview_text = 0x7f06003d;
			public const int textView10 = 0x7f06003e;
			public const int textView11 = 0x7f06003f;
			public const int textView12 = 0x7f060040;
			public const int textView13 = 0x7f060041;
			public const int textView14 = 0x7f060042;
			public const int textView15 = 0x7f060043;
			public const int textView16 = 0x7f060044;
			public const int textView2 = 0x7f060045;
			public const int textView4 = 0x7f060046;
			public const int textView5 = 0x7f060047;
			public const int textView6 = 0x7f060048;
			public const int textView7 = 0x7f060049;
			public const int textView8 = 0x7f06004a;
			public const int textView9 = 0x7f06004b;
			public const int thumbnailgridview = 0x7f06004c;
			public const int timestampTextView = 0x7f06004d;
			public const int toolbar_title = 0x7f06004e;
			public const int upload_button = 0x7f06004f;
			public const int visibleAllButton = 0x7f060050;
			public const int waveformView = 0x7f060051;
			public const int wavelengthTextView = 0x7f060052;
			public const int wifiConnectionList = 0x7f060053;

			private Id()
			{
			}
		}

		public partial class Layout
		{
			public const int Activity_SettingActivity = 0x7f030000;
			public const int DeviceFileIOActivity = 0x7f030001;
			public const int Dropbox = 0x7f030002;
			public const int DropboxSignIn = 0x7f030003;
			public const int EditView = 0x7f030004;
			public const int EventListActivity = 0x7f030005;
			public const int FileListElement = 0x7f030006;
			public const int FolderEditDialog = 0x7f030007;
			public const int PasswordInputDialog = 0x7f030008;
			public const int SimpleListView = 0x7f030009;
			public const int StorageFileListElement = 0x7f03000a;
			public const int ThumbnailListElement = 0x7f03000b;
			public const int Waveform = 0x7f03000c;
			public const int Waveform_Analysis = 0x7f03000d;
			public const int WifiConnectionDialog = 0x7f03000e;
			public const int dialog_processing = 0x7f03000f;
			public const int dialog_progress = 0x7f030010;
			public const int event_listview_item = 0x7f030011;
			public const int file_list = 0x7f030012;
			public const int file_thumbnailview = 0x7f030013;
			public const int listview = 0x7f030014;
			public const int localall_connect_view = 0x7f030015;
			public const int main = 0x7f030016;
			public const int password_input = 0x7f030017;
			public const int sub_menu = 0x7f030018;
			public const int sub_menu2 = 0x7f030019;
			public const int toolbar = 0x7f03001a;

			private Layout()
			{
			}
		}

		public partial class String
		{
			public const int ac_button_deselectall = 0x7f040000;
			public const int ac_button_selectall = 0x7f040001;
			public const int analysisPage_pulseWidth = 0x7f040002;
			public const int analysisPage_rangeDistance = 0x7f040003;
			public const int analysisPage_wavelength = 0x7f040004;
			public const int app_bar_connected_AQ1000 = 0x7f040005;
			public const int app_bar_connected_AQ1210 = 0x7f040006;
			public const int app_bar_connected_flash_air = 0x7f040007;
			public const int application_name = 0x7f040008;
			public const int back = 0x7f040009;
			public const int button_cansel = 0x7f04000a;
			public const int button_changelayout = 0x7f04000b;
			public const int button_changenetwork = 0x7f04000c;
			public const int button_connect = 0x7f04000d;
			public const int button_done = 0x7f04000e;
			public const int button_download = 0x7f04000f;
			public const int button_interinalstorage = 0x7f040010;
			public const int button_mail_atatchment = 0x7f040011;
			public const int button_ok = 0x7f040012;
			public const int button_refresh = 0x7f040013;
			public const int button_relode = 0x7f040014;
			public const int button_save_here = 0x7f040015;
			public const int button_settings = 0x7f040016;
			public const int button_targethands = 0x7f040017;
			public const int button_upload = 0x7f040018;
			public const int button_wifisetting = 0x7f040019;
			public const int cancel = 0x7f04001a;
			public const int cannotConnectServer = 0x7f04001b;
			public const int certification = 0x7f04001c;
			public const int change_setting = 0x7f04001d;
			public const int check_sending_files = 0x7f04001e;
			public const int checkingFile = 0x7f04001f;
			public const int confirm = 0x7f040020;
			public const int connectMobile = 0x7f040021;
			public const int connectWifi = 0x7f040022;
			public const int connecting = 0x7f040023;
			public const int create_folder_error_message = 0x7f040024;
			public const int create_folder_error_title = 0x7f040025;
			public const int dialog_common_error_title = 0x7f040026;
			public const int dialog_common_sorformat_error_message = 0x7f040027;
			public const int dialog_common_sorformat_error_title = 0x7f040028;
			public const int dialog_flashair_connect = 0x7f040029;
			public const int dialog_network_not_connected = 0x7f04002a;
			public const int dialog_passwordinput = 0x7f04002b;
			public const int dialog_wifi_select = 0x7f04002c;
			public const int download_confirm_message = 0x7f04002d;
			public const int download_confirm_title = 0x7f04002e;
			public const int failed_change_setting = 0x7f04002f;
			public const int failed_change_setting_title = 0x7f040030;
			public const int failure_auth_session = 0x7f040031;
			public const int fileAccess = 0x7f040032;
			public const int file_folder_add_message = 0x7f040033;
			public const int file_folder_add_title = 0x7f040034;
			public const int file_name = 0x7f040035;
			public const int flash_air_device_timeout_10min = 0x7f040036;
			public const int flash_air_device_timeout_20min = 0x7f040037;
			public const int flash_air_device_timeout_30min = 0x7f040038;
			public const int flash_air_device_timeout_5min = 0x7f040039;
			public const int flash_air_device_timeout_NONE = 0x7f04003a;
			public const int flash_air_device_timeout_title = 0x7f04003b;
			public const int flash_air_new_password = 0x7f04003c;
			public const int flash_air_ssid_title = 0x7f04003d;
			public const int hint_ip_address = 0x7f04003e;
			public const int inputFolderMsg = 0x7f04003f;
			public const int local_file_IO_permission_denied_message = 0x7f040040;
			public const int local_file_IO_permission_denied_title = 0x7f040041;
			public const int login_Dropbox = 0x7f040042;
			public const int logoutFinish = 0x7f040043;
			public const int logoutFinishMsg = 0x7f040044;
			public const int logoutMsg = 0x7f040045;
			public const int logout_Dropbox = 0x7f040046;
			public const int makeNewFolder = 0x7f040047;
			public const int no = 0x7f040048;
			public const int noLogoutFinish = 0x7f040049;
			public const int ok = 0x7f04004a;
			public const int processdialog_connectingwifi = 0x7f04004b;
			public const int processdialog_filecheck = 0x7f04004c;
			public const int receive_data = 0x7f04004d;
			public const int refresh = 0x7f04004e;
			public const int request_data = 0x7f04004f;
			public const int saveConformationMsg = 0x7f040050;
			public const int savingErrorMsg = 0x7f040051;
			public const int savingErrorTitle = 0x7f040052;
			public const int selectWifi = 0x7f040053;
			public const int setting_activity_title = 0x7f040054;
			public const int show_master_code = 0x7f040055;
			public const int success_change_setting = 0x7f040056;
			public const int success_change_setting_title = 0x7f040057;
			public const int text_view_cumulate_loss = 0x7f040058;
			public const int text_view_db_per_km = 0x7f040059;
			public const int text_view_distance = 0x7f04005a;
			public const int text_view_event_no = 0x7f04005b;
			public const int text_view_event_type = 0x7f04005c;
			public const int text_view_return_loss = 0x7f04005d;
			public const int text_view_section_ior = 0x7f04005e;
			public const int text_view_splice_loss = 0x7f04005f;
			public const int toolbar_wifisetting = 0x7f040060;
			public const int unsupported_file_error_title = 0x7f040061;
			public const int view_ini_title = 0x7f040062;
			public const int wifiPassword = 0x7f040063;
			public const int yes = 0x7f040064;

			private String()
			{
			}
		}

		public partial class Style
		{
			public const int OTDRDataTransporterTheme = 0x7f050000;
			public const int Theme_PocketOTDR_NoTitleBar = 0x7f050001;

			private Style()
			{
			}
		}

		public partial class Xml
		{
			public const int file_paths = 0x7f070000;

			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
