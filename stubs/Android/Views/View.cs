// Part of the plain stand-in of the Android host: Android.Views (View, ViewGroup, LayoutInflater, input events).
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public interface IViewParent { }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, Start = 8388611, End = 8388613,
        CenterVertical = 16, Top = 48, Bottom = 80, Center = 17,
    }

    public enum LayerType { None = 0, Software = 1, Hardware = 2 }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
        public InflateException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// A view: no pixels, but id, size, state, a click listener, and what its OnDraw draws (recorded
    /// on a canvas by the host's frame pass). Sizes come from the host's layout pass: the content
    /// root gets the screen size and each child its parent's size unless its layout params fix one.
    /// </summary>
    public class View
    {
        public const int NoId = -1;
        private static readonly Dictionary<Type, bool> s_customDrawn = new Dictionary<Type, bool>();

        private readonly Context m_context;
        internal ViewGroup m_parent;
        private int m_width, m_height;
        internal bool m_dirty = true;
        internal Canvas m_lastDrawing;
        /// <summary>A framework listener (e.g. a dialog button's) that the first Click += replaces.</summary>
        internal Action m_ownClick;
        private EventHandler m_click;

        public View(Context context) { m_context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

        public Context Context => m_context;
        public Resources Resources => m_context?.Resources;
        public int Id { get; set; } = NoId;
        public IViewParent Parent => m_parent;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public Drawable Background { get; set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : new Drawable(Context.Host.Files.DrawableName(resid));

        /// <summary>As in Xamarin, the first handler added replaces the view's own listener.</summary>
        public event EventHandler Click
        {
            add { m_ownClick = null; m_click += value; }
            remove { m_click -= value; }
        }

        internal bool HasClickListener => m_ownClick != null || m_click != null;

        public virtual bool PerformClick()
        {
            if (!HasClickListener) return false;
            m_ownClick?.Invoke();
            m_click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public int Width => m_width;
        public int Height => m_height;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Keeps only the size bits of each spec, ignores the mode and runs no OnMeasure. On
            // Android, Measure calls OnMeasure, whose default gives the suggested minimum size for
            // an unspecified spec.
            MeasuredWidth = widthMeasureSpec & 0x3fffffff;
            MeasuredHeight = heightMeasureSpec & 0x3fffffff;
        }

        public void Layout(int l, int t, int r, int b)
        {
            // Only width and height are kept, so the view has no position. Android also records
            // left and top, exposed as the Left, Top, Right and Bottom properties.
            bool changed = SetFrame(r - l, b - t);
            OnLayout(changed, l, t, r, b);
        }

        internal bool SetFrame(int width, int height)
        {
            if (width == m_width && height == m_height) return false;
            int oldWidth = m_width, oldHeight = m_height;
            m_width = width;
            m_height = height;
            m_dirty = true;
            OnSizeChanged(width, height, oldWidth, oldHeight);
            return true;
        }

        internal void CallOnLayout(bool changed, int width, int height) => OnLayout(changed, 0, 0, width, height);

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        /// <summary>
        /// Draws only OnDraw and the children. Android's Draw also paints the Background,
        /// scrollbars and foreground.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }

        /// <summary>Draws the view itself (not its children) on a recording canvas for the screen.</summary>
        internal void DrawSelf(Canvas canvas)
        {
            canvas.m_skipChildren = true;
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        /// <summary>Whether the app's class draws something itself (overrides OnDraw or DispatchDraw).</summary>
        internal bool IsCustomDrawn
        {
            get
            {
                Type type = GetType();
                lock (s_customDrawn)
                {
                    if (!s_customDrawn.TryGetValue(type, out bool custom))
                    {
                        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
                        custom = type.GetMethod("OnDraw", flags, null, new[] { typeof(Canvas) }, null).DeclaringType.Assembly != typeof(View).Assembly
                            || type.GetMethod("DispatchDraw", flags, null, new[] { typeof(Canvas) }, null).DeclaringType.Assembly != typeof(View).Assembly;
                        s_customDrawn[type] = custom;
                    }
                    return custom;
                }
            }
        }

        /// <summary>Asks for a redraw: OnDraw runs in the host's next frame.</summary>
        public virtual void Invalidate() { m_dirty = true; }
        public void PostInvalidate() => Invalidate();
        /// <summary>
        /// Both ignore their arguments here. On Android they set the will-not-draw flag and the
        /// view's layer type.
        /// </summary>
        public void SetWillNotDraw(bool willNotDraw) { }
        public void SetLayerType(LayerType layerType, Paint paint) { }

        /// <summary>
        /// Always false here, so a touch never performs a click. Android's default handles
        /// clickable views and performs the click when the touch is released.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        /// <summary>
        /// Goes straight to OnTouchEvent, and ViewGroup does not route events to its children here.
        /// On Android, dispatch first offers the event to a touch listener, and a ViewGroup passes
        /// it to the child under the touch.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

        public bool Post(Action action) { Context.Host.Looper.Post(action); return true; }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> m_children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        internal IReadOnlyList<View> Children => m_children;
        public int ChildCount => m_children.Count;
        public View GetChildAt(int index) => index >= 0 && index < m_children.Count ? m_children[index] : null;
        public int IndexOfChild(View child) => m_children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.m_parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.m_parent = this;
            if (index < 0 || index > m_children.Count) m_children.Add(child);
            else m_children.Insert(index, child);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        public virtual void RemoveView(View view)
        {
            if (m_children.Remove(view)) view.m_parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (View child in m_children) child.m_parent = null;
            m_children.Clear();
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (View child in m_children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            if (canvas.m_skipChildren) return;
            foreach (View child in m_children)
            {
                // Every child draws on the same canvas at its origin. Android first translates the
                // canvas to each child's bounds and clips it there.
                if (child.Visibility == ViewStates.Visible) child.Draw(canvas);
            }
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }
    }

    /// <summary>Builds views from the app's layout files (Resources/layout/NAME.xml).</summary>
    public class LayoutInflater
    {
        private LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>With a root, the view is added to it and the root is returned.</summary>
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Context.Host.Files.Inflate(resource, Context);
            // When the view is not attached, the root is ignored here. Android still uses the root
            // to give the view layout params from the layout file.
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public sealed class MotionEvent
    {
        private readonly float m_x, m_y;

        private MotionEvent(MotionEventActions action, float x, float y) { Action = action; m_x = x; m_y = y; }

        /// <summary>
        /// Down time, event time and meta state are dropped. Android keeps them as DownTime,
        /// EventTime and MetaState.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public float GetX() => m_x;
        public float GetY() => m_y;
    }

    public enum Keycode { Home = 3, Back = 4, Menu = 82 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    [Flags]
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4 }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        bool IsVisible { get; }
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetVisible(bool visible);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    internal sealed class Menu : IMenu
    {
        private readonly List<MenuItem> m_items = new List<MenuItem>();

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, order, title);
            int at = m_items.FindIndex(i => i.Order > order);
            if (at < 0) m_items.Add(item); else m_items.Insert(at, item);
            return item;
        }

        public IMenuItem FindItem(int id) => m_items.Find(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => m_items[index];
        public int Size() => m_items.Count;
        public void Clear() => m_items.Clear();
        internal IEnumerable<MenuItem> Items => m_items;
    }

    internal sealed class MenuItem : IMenuItem
    {
        public MenuItem(int itemId, int order, string title) { ItemId = itemId; Order = order; Title = title; }
        public int ItemId { get; }
        public int Order { get; }
        public string Title { get; }
        public bool IsVisible { get; private set; } = true;
        /// <summary>
        /// Only resolves the id and keeps no icon. On Android the item stores the icon for display.
        /// </summary>
        public IMenuItem SetIcon(int iconRes) { Context.Host.Files.DrawableName(iconRes); return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) { }
    }

    /// <summary>The contextual action bar (select mode) with its own menu.</summary>
    public class ActionMode
    {
        private readonly Android.App.Activity m_activity;
        private readonly ICallback m_callback;
        private readonly Menu m_menu = new Menu();
        private bool m_finished;

        internal ActionMode(Android.App.Activity activity, ICallback callback) { m_activity = activity; m_callback = callback; }

        public IMenu Menu => m_menu;
        internal ICallback Callback => m_callback;
        internal IEnumerable<MenuItem> Items => m_menu.Items;

        public void Finish()
        {
            if (m_finished) return;
            m_finished = true;
            m_activity.ActionModeFinished(this);
            m_callback.OnDestroyActionMode(this);
        }

        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}
