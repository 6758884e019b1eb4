/*
 * Wraps a Dropbox Core API session for Android. It restores a saved OAuth2 access token from
 * private shared preferences, starts the OAuth2 flow when none is stored, and saves the token once
 * the flow returns. TryAuthentication must run first, because it alone creates dropboxApi, which
 * isLinked, ExecuteLogout and both authentication-session methods read. The expected order is
 * TryAuthentication, then StartAuthenticationSession if it returned false, then
 * closeAuthenticationSession when control comes back after the flow.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Widget;
using Dropbox.CoreApi.Android;
using Dropbox.CoreApi.Android.Session;
using System;
using System.Text;

namespace OTDR_Data_Transporter.Droid
{
    class AuthManager
    {
        private const string APPKEY = "YOUR_DROPBOX_APP_KEY";
        private const string APPSECRET = "YOUR_DROPBOX_APP_SECRET";

        /// <summary>
        /// Null until TryAuthentication runs, and each call to it replaces this with a new session
        /// built from whatever token is stored at that moment.
        /// </summary>
        private DropboxApi dropboxApi;

        private const string ACCOUNT_PREFS_NAME = "prefs";
        private const string ACCESS_TOKEN_NAME = "ACCESS_TOKEN";

        /// <summary>
        /// Set only when a linked session is found or a finished flow yields a token; logout does
        /// not reset it.
        /// </summary>
        public string accessToken { get; private set; }


        public bool isLinked { get { return this.dropboxApi.Session.IsLinked; } }

        public AuthManager()
        {
        }

        public void ExecuteLogout(Context context)
        {
            // Unlinks first and then clears the preferences, so the next TryAuthentication finds
            // no token and builds an unlinked session.
            this.dropboxApi.Session.Unlink();
            ClearToken(context);
        }

        public bool TryAuthentication(Context context)
        {
            bool result = false;
            
            this.dropboxApi = new DropboxApi(buildSession(context));
            var session = this.dropboxApi.Session as AndroidAuthSession;

            // This check only shows a toast when no activity answers the app-key URI;
            // authentication goes on either way.
            checkAppKeySetup(context);

            // 接続済みであればアクセストークンを取得する
            if (this.dropboxApi.Session.IsLinked)
            {
                result = true;
                accessToken = session.OAuth2AccessToken;
            }

            return result;
        }

        public void StartAuthenticationSession(Context context)
        {
            var session = this.dropboxApi.Session as AndroidAuthSession;
            // The flow's outcome is not returned here; closeAuthenticationSession reads it from
            // the same session afterwards.
            session.StartOAuth2Authentication(context);
        }

        public void closeAuthenticationSession(Context context)
        {
            var session = this.dropboxApi.Session as AndroidAuthSession;
            // When the flow did not succeed, nothing is stored and accessToken keeps its previous
            // value.
            if (session.AuthenticationSuccessful())
            {
                // MANDATORY call to complete auth.
                // Sets the access token.
                try
                {
                    session.FinishAuthentication();

                    // アクセストークンを保存して次回以降の再認証を不要にする
                    string token = session.OAuth2AccessToken;
                    // Storing the token lets the next buildSession create an already linked
                    // session without another login.
                    storeToken(context, token);
                    accessToken = token;
                }
                catch (InvalidOperationException ex)
                {
                    // If finishing throws InvalidOperationException, its message is shown as a
                    // short toast, and no token is stored or set.
                    Toast.MakeText(context, ex.Message, ToastLength.Short).Show();
                }
            }
        }

        private AndroidAuthSession buildSession(Context context)
        {
            AppKeyPair appKeyPair = new AppKeyPair(APPKEY, APPSECRET);
            AndroidAuthSession session;

            string token = getToken(context);
            // A stored token gives a session that is linked from the start; without one, the
            // session uses the Dropbox access type and needs the OAuth2 flow.
            if (token != null)
            {
                session = new AndroidAuthSession(appKeyPair, token);
            }
            else
            {
                session = new AndroidAuthSession(appKeyPair, SessionAccessType.Dropbox);
            }

            return session;
        }

        private string getToken(Context context)
        {
            string result = null;

            ISharedPreferences prefs = context.GetSharedPreferences(ACCOUNT_PREFS_NAME, FileCreationMode.Private);
            // Returns null when the key is absent, which buildSession treats as "no saved login".
            string value = prefs.GetString(ACCESS_TOKEN_NAME, null);
            if (value != null)
            {
                result = value;
            }

            return result;
        }

        private void storeToken(Context context, string token)
        {
            ISharedPreferencesEditor edit = context.GetSharedPreferences(ACCOUNT_PREFS_NAME, FileCreationMode.Private).Edit();
            edit.PutString(ACCESS_TOKEN_NAME, token);
            edit.Commit();
        }

        private void ClearToken(Context context)
        {
            var edit = context.GetSharedPreferences(ACCOUNT_PREFS_NAME, FileCreationMode.Private).Edit();
            // Clear removes every entry in the "prefs" file, not only the access token.
            edit.Clear();
            edit.Commit();
        }

        private void checkAppKeySetup(Context context)
        {
            // Check to make sure that we have a valid app key
            Intent testIntent = new Intent(Intent.ActionView);
            String scheme = "db-" + APPKEY;
            // Builds a URI of the form db-<app key>://1/text and asks the package manager for
            // activities whose intent filters accept it; an empty result triggers the toast.
            String uri = scheme + "://" + 1 + "/text";
            testIntent.SetData(Android.Net.Uri.Parse(uri));
            PackageManager pm = context.PackageManager;

            if (pm.QueryIntentActivities(testIntent, 0).Count == 0)
            {
                Toast.MakeText(context, "NG", ToastLength.Short).Show();
            }
        }
    }
}
