/*
 * Provides a settings screen for the card's wireless network. It is pre-filled from the "ssid",
 * "password" and "timeout" intent extras, and the Done button is enabled only while the inputs
 * pass CheckInputParameter. On Done, it asks for a master code and then submits the new SSID,
 * password and device timeout. The submit runs on a background task behind a non-cancelable
 * progress dialog, and a second dialog shows the outcome. The timeout spinner shows the
 * DEVICE_TIMEOUT labels and maps the chosen label back to milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Android.Text;
using Android.Views;

using FlashAirClient;

using OTDR_Data_Transporter.Droid.Activity.Common;

namespace OTDR_Data_Transporter.Droid
{
    [Activity(Label = "Settings")]
    public class SettingActivity : AppCompatActivity
    {
        /// <summary>
        /// Maps each spinner label to milliseconds: 0 for none, 300000 for 5 minutes (5 × 60 ×
        /// 1000), and up to 1800000 for 30 minutes. It is filled in OnCreate because the labels
        /// come from string resources.
        /// </summary>
        private Dictionary<string, int> DEVICE_TIMEOUT;
        private Button m_doneButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must run before the FindViewById calls below, which look up views in this layout.
            SetContentView(Resource.Layout.Activity_SettingActivity);
            SupportActionBar.SetTitle(Resource.String.setting_activity_title);

            DEVICE_TIMEOUT = new Dictionary<string, int>()
            {
                { GetString(Resource.String.flash_air_device_timeout_NONE), 0 },
                { GetString(Resource.String.flash_air_device_timeout_5min), 300000 },
                { GetString(Resource.String.flash_air_device_timeout_10min), 600000 },
                { GetString(Resource.String.flash_air_device_timeout_20min), 1200000 },
                { GetString(Resource.String.flash_air_device_timeout_30min), 1800000 }
            };

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            ////// フラッシュエアの設定パラメータを変更する項目を作成

            // ネットワーク名（SSID）
            TextView ssidTitle = FindViewById<TextView>(Resource.Id.settingActivity_ssid_text);
            ssidTitle.Text = GetString(Resource.String.flash_air_ssid_title);
            EditText ssid = FindViewById<EditText>(Resource.Id.settingActivity_ssid_inputbox);
            ssid.Text = Intent.GetStringExtra("ssid");

            // パスワード
            TextView passwordTitle = FindViewById<TextView>(Resource.Id.settingActivity_password_text);
            passwordTitle.Text = GetString(Resource.String.flash_air_new_password);
            EditText password = FindViewById<EditText>(Resource.Id.settingActivity_password_inputbox);
            password.Text = Intent.GetStringExtra("password");

            // タイムアウト
            TextView timeoutTitle = FindViewById<TextView>(Resource.Id.settingActivity_timeout_text);
            timeoutTitle.Text = GetString(Resource.String.flash_air_device_timeout_title);
            Spinner timeout = FindViewById<Spinner>(Resource.Id.settingActivity_timeout_spinner);

            // A missing extra defaults to 300000 ms, the 5 minute entry.
            int timeoutValue = Intent.GetIntExtra("timeout", 300000);
            var timeoutItemList = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem);
            timeoutItemList.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            foreach (var key in DEVICE_TIMEOUT.Keys)
            {
                timeoutItemList.Add(key);
            }

            timeout.Adapter = timeoutItemList;

            // The spinner items were added by enumerating DEVICE_TIMEOUT.Keys, and
            // ConvertTimeoutValueToIndex walks the same keys, so its index lines up with the
            // spinner rows.
            timeout.SetSelection(ConvertTimeoutValueToIndex(timeoutValue));

            // 「Done」ボタン
            m_doneButton = FindViewById<Button>(Resource.Id.settingActivity_done_button);
            m_doneButton.Click += delegate
            {
                var dialog = new AlertDialog.Builder(this);
                var layout = ((LayoutInflater)GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.EditView, FindViewById<ViewGroup>(Resource.Id.dialog_edittext_container));
                var editText = layout.FindViewById<EditText>(Resource.Id.dialog_edittext_inputbox);
                editText.Hint = "master code";
                // The visible-password variation shows the typed master code in plain text.
                editText.InputType = InputTypes.TextVariationVisiblePassword | InputTypes.ClassText;

                dialog.SetTitle(GetString(Resource.String.certification));
                dialog.SetMessage(GetString(Resource.String.show_master_code));
                dialog.SetView(layout);
                dialog.SetCancelable(true);
                dialog.SetPositiveButton(GetString(Resource.String.yes), delegate 
                {
                    var code = editText.Text;

                    var newSSID = ssid.Text;
                    var newPassword = password.Text;
                    // SelectedItem is one of the DEVICE_TIMEOUT labels added to the spinner, so
                    // the lookup always finds its millisecond value.
                    var changedTimeout = DEVICE_TIMEOUT[(string)timeout.SelectedItem];

                    ExecuteChangeFlashAirSettings(code, newSSID, newPassword, changedTimeout);
                });
                dialog.SetNegativeButton(GetString(Resource.String.no), delegate { return; });

                dialog.Create().Show();
            };
            // The Done button state is recomputed only when either field's text changes; it is not
            // set when the screen opens.
            ssid.TextChanged += delegate
            {
                CheckInputParameter(ssid.Text.Length, password.Text.Length);
            };
            password.TextChanged += delegate
            {
                CheckInputParameter(ssid.Text.Length, password.Text.Length);
            };
        }

        /// <summary>
        /// Done requires a non-empty SSID and a password of at least 8 characters. For example,
        /// lengths (4, 8) enable it, while (4, 7) or (0, 12) disable it.
        /// </summary>
        private void CheckInputParameter(int ssidLength, int passwordLength)
        {
            if (ssidLength != 0 && passwordLength > 7)
            {
                m_doneButton.Enabled = true;
            }
            else { m_doneButton.Enabled = false; }
        }

        /// <summary>
        /// Returns the label whose value equals the given milliseconds, or the 5 minute label when
        /// none matches.
        /// </summary>
        private string ConvertTimeoutValueToString(int value)
        {
            var result = "";

            foreach (var key in DEVICE_TIMEOUT.Keys)
            {
                if (value == DEVICE_TIMEOUT[key])
                {
                    result = key;
                    break;
                }
            }

            if (result == "")
            {
                result = GetString(Resource.String.flash_air_device_timeout_5min);
            }

            return result;
        }

        /// <summary>
        /// Returns the position, in DEVICE_TIMEOUT.Keys enumeration order, of the first label whose
        /// value matches. A value with no entry, such as 120000, falls back to index 1.
        /// </summary>
        private int ConvertTimeoutValueToIndex(int value)
        {
            var result = 1;

            var listCount = 0;
            foreach (var key in DEVICE_TIMEOUT.Keys)
            {
                if (value == DEVICE_TIMEOUT[key])
                {
                    result = listCount;
                    break;
                }

                listCount++;
            }

            return result;
        }

        /// <summary>
        /// Shows a non-cancelable progress dialog, fills a new FlashAir configuration and submits
        /// it with the master code on a background task. An exception from Submit leaves isSuccess
        /// false, so it is reported the same way as a rejected submit.
        /// </summary>
        private async void ExecuteChangeFlashAirSettings(string masterCode, string newSSID, string newPassword, int timeout)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetCancelable(false);
            var view = ((LayoutInflater)GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.SimpleListView, FindViewById<ViewGroup>(Resource.Id.simpleListview_container));
            view.FindViewById<TextView>(Resource.Id.simpleListview_text).Text = GetString(Resource.String.change_setting);
            builder.SetView(view);
            var dialog = builder.Create();
            dialog.Show();

            var flashAir = new FlashAir();
            flashAir.Config.NetworkSSID = newSSID;
            flashAir.Config.NetworkPassword = newPassword;
            // This TimeSpan constructor takes days, hours, minutes, seconds and milliseconds, so
            // timeout is read as milliseconds; 300000 becomes 5 minutes.
            flashAir.Config.DeviceTimeout = new TimeSpan(0, 0, 0, 0, timeout);

            bool isSuccess = false;
            try
            {
                isSuccess = await Task.Run(() => { return flashAir.Config.Submit(masterCode); });
            }
            catch (Exception e)
            {
            }

            if (isSuccess)
            {
                AlertDialog.Builder alertDialog = new AlertDialog.Builder(this);
                alertDialog.SetTitle(GetString(Resource.String.success_change_setting_title));
                alertDialog.SetMessage(GetString(Resource.String.success_change_setting));
                alertDialog.SetPositiveButton(GetString(Resource.String.yes), delegate { return; });
                alertDialog.Create().Show();
            }
            else
            {
                AlertDialog.Builder alertDialog = new AlertDialog.Builder(this);
                alertDialog.SetTitle(GetString(Resource.String.failed_change_setting_title));
                alertDialog.SetMessage(GetString(Resource.String.failed_change_setting));
                alertDialog.SetPositiveButton(GetString(Resource.String.yes), delegate { return; });
                alertDialog.Create().Show();
            }

            // The progress dialog is dismissed only after the result dialog has been shown, on
            // both paths.
            dialog.Dismiss();
        }

        /// <summary>
        /// Any selected option item, including the Up arrow enabled in OnCreate, finishes the
        /// activity.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Finish();

            return base.OnOptionsItemSelected(item);
        }
    }
}
