// Plain stand-in of the cloud drive's Android sign-in SDK: sign-in always succeeds and no key is
// checked. Starting it pauses and resumes the calling activity, as when the sign-in screen returns.
using System;
using System.Reflection;
using System.Threading;
using Android.Content;
using Dropbox.CoreApi.Android.Session;

namespace Dropbox.CoreApi.Android
{
    public class DropboxApi
    {
        public DropboxApi(AndroidAuthSession session)
        {
            Session = session;
        }

        public AndroidAuthSession Session { get; }
    }
}

namespace Dropbox.CoreApi.Android.Session
{
    public class AppKeyPair
    {
        public AppKeyPair(string key, string secret)
        {
        }
    }

    public enum SessionAccessType
    {
        AppFolder,
        Dropbox,
    }

    public class AndroidAuthSession
    {
        bool signedIn;

        public AndroidAuthSession(AppKeyPair appKeyPair, string oauth2AccessToken)
        {
            OAuth2AccessToken = oauth2AccessToken;
        }

        public AndroidAuthSession(AppKeyPair appKeyPair, SessionAccessType type)
        {
        }

        public string OAuth2AccessToken { get; private set; }

        public bool IsLinked
        {
            get { return OAuth2AccessToken != null; }
        }

        public void Unlink()
        {
            OAuth2AccessToken = null;
        }

        public void StartOAuth2Authentication(Context context)
        {
            signedIn = true;
            // The sign-in screen comes and goes: the activity is paused, then resumed.
            SynchronizationContext.Current.Post(_ =>
            {
                foreach (string name in new[] { "OnPause", "OnResume" })
                {
                    context.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(context, null);
                }
            }, null);
        }

        public bool AuthenticationSuccessful()
        {
            return signedIn;
        }

        public void FinishAuthentication()
        {
            signedIn = false;
            OAuth2AccessToken = "standin-" + Guid.NewGuid().ToString("N");
        }
    }
}
