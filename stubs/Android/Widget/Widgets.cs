// Part of the plain stand-in of the Android host: Android.Widget views (texts, buttons, images, layouts, toast).
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextView : View
    {
        private string m_text = "";
        internal int m_fixedWidth = -1;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>Setting it raises TextChanged (as a TextWatcher sees setText).</summary>
        public string Text
        {
            get => m_text;
            set
            {
                string old = m_text;
                m_text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(m_text, 0, old.Length, m_text.Length));
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Hint { get; set; }
        /// <summary>
        /// Reading gives back the number last set, while Android's getter gives pixels and its
        /// setter takes scaled pixels, so the two match only at a scale of one.
        /// </summary>
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public void SetWidth(int pixels) { m_fixedWidth = pixels; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    /// <summary>A tap (PerformClick) toggles Checked, then raises Click.</summary>
    public abstract class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public virtual bool Checked { get; set; }
        public virtual void Toggle() => Checked = !Checked;

        /// <summary>
        /// Always returns true here, whereas Android's CompoundButton returns whether a click
        /// listener ran.
        /// </summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class ImageView : View
    {
        private Bitmap m_bitmap;
        private string m_imageName;

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>What the view shows: the bitmap's name (drawable/x, decoded N bytes, ...) or null.</summary>
        internal string ImageName
        {
            get => m_bitmap != null ? m_bitmap.Describe() : m_imageName;
            set { m_imageName = value; m_bitmap = null; }
        }

        public void SetImageBitmap(Bitmap bm) { m_bitmap = bm; m_imageName = null; }
        public void SetImageResource(int resId) => ImageName = resId == 0 ? null : Context.Host.Files.DrawableName(resId);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class ProgressBar : View
    {
        private int m_progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>
        /// Lowering Max here leaves a larger Progress in place, while Android's setMax pulls the
        /// progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        /// <summary>Kept within 0..Max, as on Android.</summary>
        public int Progress { get => m_progress; set => m_progress = Math.Max(0, Math.Min(Max, value)); }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// Gravity starts at 0 here, while Android's FrameLayout and LinearLayout params start
            /// at -1, which means unspecified.
            /// </summary>
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            /// <summary>
            /// Starts at 0 here as well, unlike Android's -1 for unspecified gravity.
            /// </summary>
            public GravityFlags Gravity { get; set; }
            public float Weight { get; set; }
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A short message; shown on the host's screen print.</summary>
    public class Toast
    {
        private readonly string m_text;
        private Toast(string text) { m_text = text; }

        /// <summary>
        /// The duration is dropped, so the toast has no display time, while on Android it sets how
        /// long the message stays on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        public void Show() => Context.Host.AddToast(m_text);
    }
}
