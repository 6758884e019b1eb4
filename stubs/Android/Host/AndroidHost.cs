// Part of the plain stand-in of the Android host: the host itself (activity stack, input, console loop).
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    /// <summary>
    /// Runs the app as Android would: a UI looper thread, the activity stack, dialogs, toasts and
    /// intents to other apps, and the user's input (taps, typing, menu, Back, touch, rotation).
    /// Every operation called from another thread runs on the UI thread and then waits until the
    /// app is idle. One host runs at a time (AndroidHost.Current).
    /// </summary>
    public sealed partial class AndroidHost : IDisposable
    {
        /// <summary>
        /// Drives the app from a caller's thread. Each input method looks up its target on the UI
        /// looper, where a lookup error is thrown back to the caller, then acts there, where an app
        /// exception is only recorded. WaitIdle then polls until the looper stays idle across two
        /// checks and a Frame call. Activities live in a list used as a stack: Launch pauses the
        /// top before pushing and creating the new one. Pop destroys an activity, hands its result
        /// to a caller still on the stack, and resumes the new top if it was on top. MarkCommand
        /// notes the counts of outside intents, toasts and crashes before each command.
        /// </summary>
        private static AndroidHost s_current;

        internal readonly AppFiles Files;
        internal readonly UiLooper Looper;
        private readonly object m_lock = new object();
        private readonly List<Activity> m_stack = new List<Activity>();
        private readonly List<Dialog> m_dialogs = new List<Dialog>();
        private readonly List<Intent> m_outside = new List<Intent>();
        private readonly List<string> m_toasts = new List<string>();
        private readonly List<Exception> m_crashes = new List<Exception>();
        private readonly HashSet<string> m_granted = new HashSet<string>();
        private int m_outsideMark, m_toastMark, m_crashMark;
        private bool m_disposed;

        /// <summary>device null: a device from DeviceSettings.Load(null). The app's files are read from the folder of appAssembly.</summary>
        public AndroidHost(Assembly appAssembly, Device device = null)
        {
            if (appAssembly == null) throw new ArgumentNullException(nameof(appAssembly));
            Device = device ?? new Device(DeviceSettings.Load(null));
            Device.Current = Device;
            Files = new AppFiles(appAssembly);
            Looper = new UiLooper(RecordCrash);
            s_current = this;
        }

        public static AndroidHost Current => s_current;
        public Device Device { get; }

        public Activity CurrentActivity { get { lock (m_lock) return m_stack.LastOrDefault(); } }
        public IReadOnlyList<Intent> OutsideIntents { get { lock (m_lock) return m_outside.ToList(); } }
        public IReadOnlyList<string> Toasts { get { lock (m_lock) return m_toasts.ToList(); } }
        /// <summary>App exceptions that reached the UI thread (the app would have crashed); shown on the screen.</summary>
        public IReadOnlyList<Exception> Crashes { get { lock (m_lock) return m_crashes.ToList(); } }
        /// <summary>The showing dialogs of the current activity, topmost last.</summary>
        public IReadOnlyList<Dialog> ShowingDialogs { get { lock (m_lock) return DialogsOf(m_stack.LastOrDefault()); } }

        /// <summary>Applies the device's proxy, starts the MainLauncher activity and waits until idle.</summary>
        public void Start()
        {
            Device.ApplyProxy();
            Type main = Files.App.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                ((ActivityAttribute)Attribute.GetCustomAttribute(t, typeof(ActivityAttribute)))?.MainLauncher == true)
                ?? throw new InvalidOperationException("no activity with [Activity(MainLauncher = true)] in " + Files.App.GetName().Name);
            RunOp(() => () => Launch(main, new Intent(Intent.ActionMain), null, -1));
        }

        // ---- the user's input ----

        /// <summary>Taps "#id" or the view showing a text (topmost dialog first); a list row by any text in it.</summary>
        public void Tap(string textOrId) => RunOp(() => { View v = Find(textOrId); return () => TapView(v); });

        public void LongTap(string text) => RunOp(() =>
        {
            View v = Find(text);
            var row = RowOf(v) ?? throw new InvalidOperationException("'" + text + "' is not in a list row");
            return () => row.Item1.PerformItemLongClick(row.Item2, row.Item3, row.Item1.m_adapter.GetItemId(row.Item3));
        });

        /// <summary>Taps the checkbox in the list row holding text (or the checkbox showing it).</summary>
        public void Check(string text) => RunOp(() =>
        {
            View v = Find(text);
            View box = v is CompoundButton ? v : Visible(RowOf(v)?.Item2 ?? throw new InvalidOperationException("'" + text + "' is not in a list row"))
                .OfType<CompoundButton>().FirstOrDefault() ?? throw new InvalidOperationException("no checkbox in the row of '" + text + "'");
            return () => TapView(box);
        });

        /// <summary>Sets the text of the edit box "#id" or the one showing that hint.</summary>
        public void Type(string target, string text) => RunOp(() =>
        {
            View v = target.StartsWith("#") ? Find(target) : FindEdit(target);
            if (!(v is EditText edit)) throw new InvalidOperationException("'" + target + "' is not an edit box");
            if (!edit.Enabled) throw new InvalidOperationException("'" + target + "' is disabled");
            return () => edit.Text = text;
        });

        public void Select(string id, int position) => RunOp(() =>
        {
            if (!(Find(id) is Spinner spinner)) throw new InvalidOperationException("'" + id + "' is not a spinner");
            if (position < 0 || position >= spinner.Count) throw new ArgumentOutOfRangeException(nameof(position), "the spinner has " + spinner.Count + " items");
            return () => spinner.SetSelection(position);
        });

        /// <summary>An options or action-mode item by title; "up" is the up arrow (or the end of select mode).</summary>
        public void Menu(string title) => RunOp(() =>
        {
            Activity a = RequireActivity();
            if (DialogsOf(a).Count > 0) throw new InvalidOperationException("a dialog is showing: " + DialogTitle(DialogsOf(a).Last()));
            ActionMode mode = a.m_actionMode;
            if (title == "up")
            {
                if (mode != null) return () => mode.Finish();
                if (!a.m_actionBar.HomeAsUp) throw new InvalidOperationException("no up arrow on " + a.GetType().Name);
                return () => a.OnOptionsItemSelected(new Android.Views.MenuItem(Android.Resource.Id.Home, 0, "up"));
            }
            if (mode != null)
            {
                IMenuItem modeItem = MatchTitle(mode.Items, title);
                if (modeItem != null) return () => mode.Callback.OnActionItemClicked(mode, modeItem);
            }
            IMenuItem item = MatchTitle(a.m_optionsMenu.Items, title) ?? throw new InvalidOperationException("no menu item '" + title + "' on " + a.GetType().Name);
            return () => a.OnOptionsItemSelected(item);
        });

        /// <summary>Cancels a cancelable dialog, else ends select mode, else OnKeyDown(Back).</summary>
        public void Back() => RunOp(() =>
        {
            Activity a = RequireActivity();
            Dialog top = DialogsOf(a).LastOrDefault();
            if (top != null) return () => { if (top.m_cancelable) top.Cancel(); };
            ActionMode mode = a.m_actionMode;
            if (mode != null) return () => mode.Finish();
            return () => a.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
        });

        /// <summary>A touch event ("down", "move" or "up") at X,Y on the view "#id".</summary>
        public void Touch(string id, string action, float x, float y) => RunOp(() =>
        {
            View v = Find(id);
            MotionEventActions kind = action == "down" ? MotionEventActions.Down : action == "move" ? MotionEventActions.Move
                : action == "up" ? MotionEventActions.Up : throw new ArgumentException("touch action must be down, move or up");
            return () => v.DispatchTouchEvent(MotionEvent.Obtain(0, 0, kind, x, y, 0));
        });

        /// <summary>Swaps the screen's width and height and tells the activities (OnConfigurationChanged).</summary>
        public void Rotate() => RunOp(() => () =>
        {
            ScreenSettings screen = Device.Settings.Screen;
            int width = screen.WidthPixels;
            screen.WidthPixels = screen.HeightPixels;
            screen.HeightPixels = width;
            // Rotation only calls OnConfigurationChanged on each activity, unlike Android, which
            // by default destroys and recreates the activity unless it declares that it handles
            // the change.
            foreach (Activity a in Stack()) a.OnConfigurationChanged(a.Resources.Configuration);
        });

        /// <summary>Runs action on the UI thread, then waits until idle; its exception is thrown here.</summary>
        public void Post(Action action)
        {
            MarkCommand();
            Looper.Send(_ => action(), null);
            WaitIdle();
        }

        public T Run<T>(Func<T> func)
        {
            MarkCommand();
            T result = default(T);
            Looper.Send(_ => result = func(), null);
            WaitIdle();
            return result;
        }

        /// <summary>Waits until nothing is queued or running on the UI thread and no async void method is pending.</summary>
        public bool WaitIdle(int timeoutMs = 60000)
        {
            if (Looper.IsUiThread) return Looper.IsIdle;
            var clock = Stopwatch.StartNew();
            int stable = 0;
            m_timedOut = false;
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (Looper.IsIdle)
                {
                    if (++stable >= 2)
                    {
                        Looper.Send(_ => Frame(), null);
                        if (Looper.IsIdle) return true;
                        stable = 0;
                    }
                    Thread.Sleep(1);
                }
                else
                {
                    stable = 0;
                    Thread.Sleep(5);
                }
            }
            m_timedOut = true;
            return false;
        }

        public void Dispose()
        {
            if (m_disposed) return;
            m_disposed = true;
            try
            {
                Looper.Send(_ =>
                {
                    foreach (Activity a in Stack().AsEnumerable().Reverse())
                    {
                        try { a.PerformPause(); a.PerformDestroy(); } catch (Exception e) { RecordCrash(e); }
                    }
                    lock (m_lock) { m_stack.Clear(); m_dialogs.Clear(); }
                }, null);
            }
            finally
            {
                Looper.Stop();
                Interlocked.CompareExchange(ref s_current, null, this);
            }
        }

        // ---- operations: look up on the UI thread, then act (app exceptions are crashes), then wait ----

        private void RunOp(Func<Action> lookup)
        {
            if (m_disposed) throw new ObjectDisposedException(nameof(AndroidHost));
            MarkCommand();
            Exception lookupError = null;
            Looper.Send(_ =>
            {
                Action act;
                try { act = lookup(); }
                catch (Exception e) { lookupError = e; return; }
                try { act(); }
                catch (Exception e) { RecordCrash(e); }
            }, null);
            if (lookupError != null) ExceptionDispatchInfo.Capture(lookupError).Throw();
            WaitIdle();
        }

        private void MarkCommand()
        {
            lock (m_lock)
            {
                m_outsideMark = m_outside.Count;
                m_toastMark = m_toasts.Count;
                m_crashMark = m_crashes.Count;
            }
        }

        /// <summary>
        /// An exception that reaches the UI thread is recorded and printed while the app keeps
        /// running, unlike Android, where an uncaught exception ends the app's process.
        /// </summary>
        private void RecordCrash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            lock (m_lock) m_crashes.Add(e);
            Console.Error.WriteLine("[android host] app crash: " + e);
        }

        private void TapView(View v)
        {
            if (!v.Enabled) return;
            var row = RowOf(v);
            if (!(v is Button) && !v.HasClickListener)
            {
                if (row != null)
                {
                    if (row.Item1.Enabled) row.Item1.PerformItemClick(row.Item2, row.Item3, row.Item1.m_adapter.GetItemId(row.Item3));
                    return;
                }
                for (ViewGroup p = v.m_parent; p != null; p = p.m_parent)
                {
                    if (p.HasClickListener) { if (p.Enabled) p.PerformClick(); return; }
                }
            }
            v.PerformClick();
        }

        /// <summary>The list, row and position holding a view, or null.</summary>
        private static Tuple<AbsListView, View, int> RowOf(View v)
        {
            for (View child = v; child?.m_parent != null; child = child.m_parent)
            {
                if (child.m_parent is AbsListView list) return Tuple.Create(list, child, list.IndexOfChild(child));
            }
            return null;
        }

        // ---- called by the framework classes ----

        internal void StartActivity(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            if (intent.ComponentType == null)
            {
                // Another app handles it: it shows, and the user comes straight back.
                lock (m_lock) m_outside.Add(intent);
                // An intent without a component type is only recorded in OutsideIntents, and the
                // caller is paused and resumed with Result.Canceled. Android instead resolves it
                // to another app's activity and delivers that activity's result, or throws
                // ActivityNotFoundException when none matches.
                Looper.Post(() =>
                {
                    if (caller == null || !Stack().Contains(caller)) return;
                    caller.PerformPause();
                    if (requestCode >= 0) caller.DispatchActivityResult(requestCode, Result.Canceled, null);
                    if (caller == CurrentActivity) caller.PerformStartAndResume();
                });
                return;
            }
            if (!typeof(Activity).IsAssignableFrom(intent.ComponentType))
                throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.ComponentType.FullName);
            Looper.Post(() => Launch(intent.ComponentType, intent, caller, requestCode));
        }

        private void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.m_caller = caller;
            activity.m_requestCode = requestCode;
            CurrentActivity?.PerformPause();
            lock (m_lock) m_stack.Add(activity);
            activity.PerformCreate();
            activity.PerformStartAndResume();
        }

        internal void FinishActivity(Activity activity) => Looper.Post(() => Pop(activity));

        private void Pop(Activity activity)
        {
            bool wasTop;
            lock (m_lock)
            {
                if (!m_stack.Contains(activity)) return;
                wasTop = m_stack.Last() == activity;
                m_stack.Remove(activity);
                foreach (Dialog d in m_dialogs.Where(d => d.Owner == activity).ToList()) { d.Drop(); m_dialogs.Remove(d); }
            }
            activity.m_actionMode = null;
            activity.PerformPause();
            activity.PerformDestroy();
            Activity caller = activity.m_caller;
            if (caller != null && activity.m_requestCode >= 0 && Stack().Contains(caller))
                caller.DispatchActivityResult(activity.m_requestCode, activity.m_resultCode, activity.m_resultData);
            if (wasTop) CurrentActivity?.PerformStartAndResume();
        }

        internal bool IsGranted(string permission) { lock (m_lock) return m_granted.Contains(permission); }

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Looper.Post(() =>
            {
                // Permissions are decided without asking the user, from Files.Permissions alone,
                // unlike Android, which shows the user a prompt for dangerous permissions.
                Permission[] results = permissions.Select(p => Files.Permissions.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
                lock (m_lock) m_granted.UnionWith(permissions.Where(Files.Permissions.Contains));
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        internal void DialogShown(Dialog dialog) { lock (m_lock) m_dialogs.Add(dialog); }
        internal void DialogDismissed(Dialog dialog) { lock (m_lock) m_dialogs.Remove(dialog); }
        internal void AddToast(string text) { lock (m_lock) m_toasts.Add(text); }

        private List<Activity> Stack() { lock (m_lock) return m_stack.ToList(); }

        private List<Dialog> DialogsOf(Activity activity)
        {
            lock (m_lock) return activity == null ? new List<Dialog>() : m_dialogs.Where(d => d.Owner == activity || d.Owner == null).ToList();
        }

        private Activity RequireActivity() => CurrentActivity ?? throw new InvalidOperationException("no activity: the app has ended");
    }
}
