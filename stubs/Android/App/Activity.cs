// Part of the plain stand-in of the Android host: Android.App (Activity, its attribute and result).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    /// <summary>
    /// A screen. The host creates it, calls OnCreate(null), OnResume and OnCreateOptionsMenu, and
    /// takes it off the stack after Finish(), delivering the result to the activity that started it.
    /// </summary>
    public class Activity : Context
    {
        internal readonly FrameLayout m_content;
        internal readonly Menu m_optionsMenu = new Menu();
        internal readonly Android.Support.V7.App.ActionBar m_actionBar = new Android.Support.V7.App.ActionBar();
        internal ActionMode m_actionMode;
        internal Activity m_caller;
        internal int m_requestCode = -1;
        internal Result m_resultCode = Result.Canceled;
        internal Intent m_resultData;
        internal bool m_resumed, m_menuCreated;
        private bool m_finishing;

        public Activity()
        {
            m_content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
        }

        public Intent Intent { get; set; }
        public bool IsFinishing => m_finishing;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        /// <summary>Back: the base calls OnBackPressed, which finishes the activity.</summary>
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back) return false;
            OnBackPressed();
            return true;
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void InvalidateOptionsMenu()
        {
            if (m_menuCreated) CreateOptionsMenu();
        }

        public virtual void Finish()
        {
            if (m_finishing) return;
            m_finishing = true;
            Host.FinishActivity(this);
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { m_resultCode = resultCode; m_resultData = data; }

        public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);

        public virtual void SetContentView(int layoutResID)
        {
            m_content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, m_content);
        }

        public virtual void SetContentView(View view)
        {
            m_content.RemoveAllViews();
            m_content.AddView(view);
        }

        public View FindViewById(int id) => m_content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>Starts select mode (an earlier mode is finished first, as on Android).</summary>
        public ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            m_actionMode?.Finish();
            var mode = new ActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu)) return null;
            m_actionMode = mode;
            callback.OnPrepareActionMode(mode, mode.Menu);
            return mode;
        }

        internal void ActionModeFinished(ActionMode mode)
        {
            if (m_actionMode == mode) m_actionMode = null;
        }

        /// <summary>The host grants what the manifest lists and calls OnRequestPermissionsResult.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => Host.RequestPermissions(this, permissions, requestCode);

        public void RunOnUiThread(Action action)
        {
            if (Host.Looper.IsUiThread) action();
            else Host.Looper.Post(action);
        }

        // ---- called by the host ----

        internal void PerformCreate()
        {
            var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
            m_actionBar.Title = attribute?.Label != null ? Host.Files.ResolveText(attribute.Label) : Host.Files.AppLabel;
            // OnCreate always gets null here; Android passes the saved Bundle when it recreates an
            // activity.
            OnCreate(null);
        }

        internal void PerformStartAndResume()
        {
            if (m_resumed || m_finishing) return;
            OnStart();
            m_resumed = true;
            OnResume();
            if (!m_menuCreated) CreateOptionsMenu();
        }

        internal void PerformPause()
        {
            if (!m_resumed) return;
            m_resumed = false;
            OnPause();
            // Here OnStop always follows OnPause at once, unlike Android, where an activity that
            // stays partly visible is paused without being stopped.
            OnStop();
        }

        internal void PerformDestroy() => OnDestroy();

        internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void CreateOptionsMenu()
        {
            m_menuCreated = true;
            m_optionsMenu.Clear();
            OnCreateOptionsMenu(m_optionsMenu);
        }
    }
}
