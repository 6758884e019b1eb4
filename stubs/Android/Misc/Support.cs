// Part of the plain stand-in of the Android host: the support libraries (AppCompat, FileProvider) and OxyPlot's PlotView.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar => m_actionBar;
    }

    /// <summary>The bar on top: title (from the activity's Label) and the up arrow.</summary>
    public class ActionBar
    {
        public string Title { get; set; }
        internal bool HomeAsUp { get; private set; }

        public void SetTitle(int resId) { Title = Context.Host.Files.GetString(resId); }
        public void SetTitle(string title) { Title = title; }
        /// <summary>
        /// The drawable name is looked up and dropped, so no icon is kept or printed, unlike the
        /// real ActionBar, which shows it.
        /// </summary>
        public void SetIcon(int resId) { Context.Host.Files.DrawableName(resId); }
        /// <summary>
        /// Does nothing in this stub, where the real ActionBar shows or hides its home icon.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { HomeAsUp = showHomeAsUp; }
        /// <summary>
        /// Also does nothing here, where the real ActionBar enables or disables the home button.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
    }
}

namespace Android.Support.V4.Content
{
    public class FileProvider
    {
        /// <summary>
        /// content://AUTHORITY/NAME/PATH for a file under one of the roots of the provider's paths
        /// file (Resources/xml); throws, as Android does, for an unknown authority or a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var files = Context.Host.Files;
            if (!files.ProviderPaths.TryGetValue(authority, out string pathsName))
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            // GetFullPath does not resolve symbolic links, unlike Android's FileProvider, which
            // matches the canonical path, so a link into a root can map to another URI or fail
            // here.
            string path = Path.GetFullPath(file.Path);
            string sdcard = Android.OS.Environment.ExternalStorageDirectory.Path;
            string data = Android.Host.Device.Current.DataDir;
            var roots = new List<KeyValuePair<string, string>>();
            string pathsFile = files.FindResourceFile("xml", pathsName);
            if (pathsFile != null)
            {
                foreach (XElement e in XDocument.Load(pathsFile).Root.Elements())
                {
                    string baseDir;
                    switch (e.Name.LocalName)
                    {
                        case "root-path": baseDir = "/"; break;
                        case "files-path": baseDir = Path.Combine(data, "files"); break;
                        case "cache-path": baseDir = Path.Combine(data, "cache"); break;
                        case "external-path": baseDir = sdcard; break;
                        case "external-files-path": baseDir = context.GetExternalFilesDir(null).Path; break;
                        default: continue;
                    }
                    roots.Add(new KeyValuePair<string, string>((string)e.Attribute("name"), Path.GetFullPath(Path.Combine(baseDir, (string)e.Attribute("path") ?? "."))));
                }
            }
            foreach (var root in roots.OrderByDescending(r => r.Value.Length))
            {
                string rootDir = root.Value.TrimEnd('/');
                if (path.StartsWith(rootDir + "/"))
                {
                    string rest = string.Join("/", path.Substring(rootDir.Length + 1).Split('/').Select(Uri.EscapeDataString));
                    return Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeDataString(root.Key) + "/" + rest);
                }
            }
            throw new ArgumentException("Failed to find configured root that contains " + path);
        }
    }
}

namespace OxyPlot.Xamarin.Android
{
    /// <summary>
    /// Shows a PlotModel. Invalidate()/InvalidatePlot update the model, so its axes' actual ranges
    /// are known; the screen print shows the series' points and the axis ranges.
    /// </summary>
    public class PlotView : global::Android.Views.View, IPlotView
    {
        private PlotModel m_model;

        public PlotView(global::Android.Content.Context context) : base(context) { }
        public PlotView(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public PlotView(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public PlotModel Model
        {
            get => m_model;
            set
            {
                if (m_model == value) return;
                if (m_model != null) ((IPlotModel)m_model).AttachPlotView(null);
                m_model = value;
                if (value != null) ((IPlotModel)value).AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public void InvalidatePlot(bool updateData = true)
        {
            if (m_model != null) ((IPlotModel)m_model).Update(updateData);
            base.Invalidate();
        }

        public override void Invalidate() => InvalidatePlot(true);

        PlotModel IPlotView.ActualModel => m_model;
        Model IView.ActualModel => m_model;
        /// <summary>
        /// No controller here, so touches never reach the plot, whereas the real PlotView falls
        /// back to a default PlotController.
        /// </summary>
        IController IView.ActualController => null;
        OxyRect IView.ClientArea => new OxyRect(0, 0, Width, Height);
        /// <summary>
        /// The tracker, clipboard, zoom rectangle and cursor calls here do nothing in this stub,
        /// where the real view shows or applies them.
        /// </summary>
        void IPlotView.HideTracker() { }
        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }
        void IPlotView.SetClipboardText(string text) { }
        void IView.HideZoomRectangle() { }
        void IView.ShowZoomRectangle(OxyRect rectangle) { }
        void IView.SetCursorType(CursorType cursorType) { }
    }
}
