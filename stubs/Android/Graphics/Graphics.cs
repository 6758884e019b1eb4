// Part of the plain stand-in of the Android host: Android.Graphics (no pixels: bitmaps have names, canvases record).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        public static Color Transparent { get; } = Named("Transparent", 0, 0, 0, 0);
        public static Color Black { get; } = Named("Black", 0, 0, 0);
        public static Color White { get; } = Named("White", 255, 255, 255);
        public static Color Gray { get; } = Named("Gray", 128, 128, 128);
        public static Color LightGray { get; } = Named("LightGray", 211, 211, 211);
        public static Color Red { get; } = Named("Red", 255, 0, 0);
        public static Color Green { get; } = Named("Green", 0, 128, 0);
        public static Color Blue { get; } = Named("Blue", 0, 0, 255);
        public static Color LightBlue { get; } = Named("LightBlue", 173, 216, 230);
        public static Color Yellow { get; } = Named("Yellow", 255, 255, 0);
        public static Color Orange { get; } = Named("Orange", 255, 165, 0);
        public static Color Magenta { get; } = Named("Magenta", 255, 0, 255);

        private static Color Named(string name, int r, int g, int b, int a = 255)
        {
            var color = new Color(r, g, b, a);
            s_names[color.ToArgb()] = name;
            return color;
        }

        public override string ToString() => s_names.TryGetValue(ToArgb(), out string name) ? name : "#" + ToArgb().ToString("X8");
    }

    /// <summary>An image: its name (the resource, "decoded N bytes", or its size) and what was drawn on it.</summary>
    public sealed class Bitmap
    {
        internal string Name;
        internal Canvas Drawing;

        private Bitmap(string name, int width, int height) { Name = name; Width = width; Height = height; }

        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap("bitmap " + width + "x" + height, width, height);
        internal static Bitmap Named(string name) => new Bitmap(name, 0, 0);

        internal string Describe() => Drawing == null || Drawing.IsEmpty ? Name : Name + " (" + Drawing.Summary() + ")";
        public override string ToString() => Describe();

        public sealed class Config
        {
            private readonly string m_name;
            private Config(string name) { m_name = name; }
            public static Config Argb8888 { get; } = new Config("ARGB_8888");
            public static Config Rgb565 { get; } = new Config("RGB_565");
            public override string ToString() => m_name;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Decodes nothing and ignores res: the bitmap holds only the drawable's name and is 0 by
        /// 0, whereas Android's BitmapFactory returns the image's pixels at their size.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => Bitmap.Named(Android.Content.Context.Host.Files.DrawableName(id));

        /// <summary>null unless the bytes start like a PNG, JPEG or BMP file.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length < 2 || offset < 0 || offset + length > data.Length) return null;
            // Only the leading signature bytes are checked, so corrupt data after them still gives
            // a bitmap and GIF or WebP data gives null, whereas Android decodes the whole image
            // and returns null only when it cannot.
            bool png = length >= 4 && data[offset] == 0x89 && data[offset + 1] == 0x50 && data[offset + 2] == 0x4E && data[offset + 3] == 0x47;
            bool jpeg = length >= 3 && data[offset] == 0xFF && data[offset + 1] == 0xD8 && data[offset + 2] == 0xFF;
            bool bmp = data[offset] == 0x42 && data[offset + 1] == 0x4D;
            return png || jpeg || bmp ? Bitmap.Named("decoded " + length + " bytes") : null;
        }
    }

    /// <summary>Records what is drawn (lines, rectangles, circles, texts) instead of drawing pixels.</summary>
    public class Canvas
    {
        internal bool m_skipChildren;
        internal int Lines, Rects, Circles;
        internal readonly List<string> Texts = new List<string>();
        private readonly int m_width, m_height;

        public Canvas() { }

        public Canvas(Bitmap bitmap)
        {
            m_width = bitmap.Width;
            m_height = bitmap.Height;
            bitmap.Drawing = this;
        }

        internal Canvas(int width, int height) { m_width = width; m_height = height; }

        public int Width => m_width;
        public int Height => m_height;

        /// <summary>
        /// Draw calls ignore coordinates and paint and only count shapes or keep the text, whereas
        /// an Android canvas paints pixels.
        /// </summary>
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => Lines++;
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => Rects++;
        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Circles++;
        public void DrawText(string text, float x, float y, Paint paint) => Texts.Add(text);

        internal bool IsEmpty => Lines + Rects + Circles + Texts.Count == 0;

        internal string Summary()
        {
            var parts = new List<string>();
            if (Lines > 0) parts.Add(Lines + (Lines == 1 ? " line" : " lines"));
            if (Rects > 0) parts.Add(Rects + (Rects == 1 ? " rect" : " rects"));
            if (Circles > 0) parts.Add(Circles + (Circles == 1 ? " circle" : " circles"));
            parts.AddRange(Texts.Select(t => "\"" + t + "\""));
            return string.Join(", ", parts);
        }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1 }

    public class PathEffect { }

    public class DashPathEffect : PathEffect
    {
        /// <summary>
        /// Intervals and phase are ignored and SetPathEffect does not keep the effect, whereas on
        /// Android it makes stroked lines dashed.
        /// </summary>
        public DashPathEffect(float[] intervals, float phase) { }
    }

    public class Paint
    {
        public Paint() { }
        public Paint(PaintFlags flags) { AntiAlias = flags.HasFlag(PaintFlags.AntiAlias); }

        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12;
        public bool AntiAlias { get; set; }
        public Style CurrentStyle { get; private set; } = Style.Fill;

        public void SetStyle(Style style) { CurrentStyle = style; }
        public PathEffect SetPathEffect(PathEffect effect) => effect;

        /// <summary>The width of a text: half the text size per character.</summary>
        public float MeasureText(string text) => (text ?? "").Length * TextSize * 0.5f;

        public sealed class Style
        {
            private Style() { }
            public static Style Fill { get; } = new Style();
            public static Style Stroke { get; } = new Style();
            public static Style FillAndStroke { get; } = new Style();
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable by name (drawable/x) or a plain color.</summary>
    public class Drawable
    {
        internal Drawable(string name) { Name = name; }
        internal string Name { get; }
        public override string ToString() => Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) : base(color.ToString()) { Color = color; }
        public Color Color { get; }
    }
}
