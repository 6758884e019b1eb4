// Part of the plain stand-in of the Android host: the app's files (Resource ids, strings, layouts, manifest).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Orientation = Android.Widget.Orientation;

namespace Android.Host
{
    /// <summary>
    /// What the app package holds: the ids of its Resource class (by reflection), the strings of
    /// Resources/values, the layouts of Resources/layout and Properties/AndroidManifest.xml, all read
    /// from the folder of the app assembly.
    /// </summary>
    internal sealed class AppFiles
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public readonly Assembly App;
        public readonly string Dir;
        public readonly string PackageName = "";
        public readonly string AppLabel = "";
        public readonly List<string> Permissions = new List<string>();
        public readonly Dictionary<string, string> ProviderPaths = new Dictionary<string, string>(); // authority -> paths xml name
        private readonly Dictionary<string, Dictionary<int, string>> m_names = new Dictionary<string, Dictionary<int, string>>();
        private readonly Dictionary<string, int> m_idByName = new Dictionary<string, int>();
        private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();
        private readonly Dictionary<string, Type> m_viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public AppFiles(Assembly app)
        {
            App = app;
            Dir = Path.GetDirectoryName(app.Location) ?? AppContext.BaseDirectory;
            Type resource = null;
            try { resource = app.GetTypes().Where(t => t.Name == "Resource" && t.GetNestedType("Layout") != null).OrderBy(t => t.FullName.EndsWith(".Droid.Resource") ? 0 : 1).FirstOrDefault(); }
            catch (ReflectionTypeLoadException) { }
            foreach (string cls in new[] { "Id", "String", "Layout", "Drawable", "Style", "Xml" })
            {
                var map = new Dictionary<int, string>();
                m_names[cls] = map;
                Type nested = resource?.GetNestedType(cls);
                if (nested == null) continue;
                foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int value = (int)f.GetValue(null);
                    map[value] = f.Name;
                    if (cls == "Id") m_idByName[f.Name] = value;
                }
            }
            foreach (var pair in FrameworkIds) { m_names["Id"][pair.Value] = pair.Key; }

            string values = Path.Combine(Dir, "Resources", "values");
            if (Directory.Exists(values))
            {
                foreach (string file in Directory.GetFiles(values, "*.xml"))
                {
                    foreach (XElement s in XDocument.Load(file).Root.Elements("string"))
                        m_strings[(string)s.Attribute("name")] = Unescape(s.Value);
                }
            }

            string manifest = Path.Combine(Dir, "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                XElement root = XDocument.Load(manifest).Root;
                PackageName = (string)root.Attribute("package") ?? "";
                Permissions.AddRange(root.Elements("uses-permission").Select(e => (string)e.Attribute(AndroidNs + "name")).Where(n => n != null));
                XElement application = root.Element("application");
                if (application != null)
                {
                    AppLabel = ResolveText((string)application.Attribute(AndroidNs + "label"));
                    foreach (XElement provider in application.Elements("provider"))
                    {
                        string paths = provider.Elements("meta-data").Select(m => (string)m.Attribute(AndroidNs + "resource")).FirstOrDefault(r => r != null);
                        foreach (string authority in ((string)provider.Attribute(AndroidNs + "authorities") ?? "").Split(';'))
                            ProviderPaths[authority.Replace("${applicationId}", PackageName)] = paths?.Replace("@xml/", "");
                    }
                }
            }
        }

        /// <summary>android.R.id names known to the framework layouts.</summary>
        public static readonly Dictionary<string, int> FrameworkIds = new Dictionary<string, int>
        {
            { "text1", Android.Resource.Id.Text1 }, { "text2", Android.Resource.Id.Text2 },
            { "home", Android.Resource.Id.Home }, { "content", Android.Resource.Id.Content },
        };

        /// <summary>The name of a resource id in one of the Resource classes ("Id", "String", ...), or null.</summary>
        public string Name(string cls, int id) => m_names[cls].TryGetValue(id, out string name) ? name : null;

        public int IdOf(string name)
        {
            if (m_idByName.TryGetValue(name, out int id)) return id;
            lock (m_idByName)
            {
                if (m_idByName.TryGetValue(name, out id)) return id;
                // An id only in a layout (not in Resource.Id): numbered apart so it still prints.
                id = 0x7f7f0000 + m_idByName.Count;
                m_idByName[name] = id;
                m_names["Id"][id] = name;
                return id;
            }
        }

        public bool TryIdOf(string name, out int id) => m_idByName.TryGetValue(name, out id);

        public string GetString(int id)
        {
            string name = Name("String", id);
            if (name == null || !m_strings.TryGetValue(name, out string text))
                throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x") + (name != null ? " (" + name + " is not in values/strings.xml)" : ""));
            return text;
        }

        /// <summary>"@string/x" resolved from strings.xml; other text as it is.</summary>
        public string ResolveText(string raw)
        {
            if (raw == null) return null;
            if (raw.StartsWith("@string/")) return m_strings.TryGetValue(raw.Substring(8), out string s) ? s : raw;
            return raw;
        }

        /// <summary>The drawable's name; throws as Android does when the id or its file is unknown.</summary>
        public string DrawableName(int id)
        {
            string name = Name("Drawable", id);
            if (name == null) throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            string res = Path.Combine(Dir, "Resources");
            bool exists = Directory.Exists(res) && Directory.GetDirectories(res, "drawable*").SelectMany(Directory.GetFiles)
                .Any(f => Path.GetFileNameWithoutExtension(f).Replace('.', '_').Equals(name, StringComparison.OrdinalIgnoreCase));
            if (!exists) throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + ": no file for drawable/" + name);
            return "drawable/" + name;
        }

        public string FindResourceFile(string folder, string name)
        {
            string dir = Path.Combine(Dir, "Resources", folder);
            if (name == null || !Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir).FirstOrDefault(f =>
                Path.GetFileNameWithoutExtension(f).Replace('.', '_').Equals(name, StringComparison.OrdinalIgnoreCase) &&
                (f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".axml", StringComparison.OrdinalIgnoreCase)));
        }

        // ---- layout inflation ----

        public View Inflate(int layoutId, Context context)
        {
            switch (layoutId)
            {
                case Android.Resource.Layout.SimpleListItem1:
                case Android.Resource.Layout.SimpleSpinnerDropDownItem:
                    // Framework layouts are built in code: simple_spinner_dropdown_item gives a
                    // plain TextView, where Android's is a CheckedTextView, and simple_list_item_2
                    // gives a vertical LinearLayout, where Android's root is a TwoLineListItem;
                    // the text1 and text2 ids match.
                    return new TextView(context) { Id = Android.Resource.Id.Text1 };
                case Android.Resource.Layout.SimpleListItem2:
                    var two = new LinearLayout(context) { Orientation = Orientation.Vertical };
                    two.AddView(new TextView(context) { Id = Android.Resource.Id.Text1 });
                    two.AddView(new TextView(context) { Id = Android.Resource.Id.Text2 });
                    return two;
            }
            string name = Name("Layout", layoutId);
            string file = FindResourceFile("layout", name);
            if (file == null)
                throw new Resources.NotFoundException("Resource ID #0x" + layoutId.ToString("x") + (name != null ? ": no file for layout/" + name : ""));
            return Create(XDocument.Load(file).Root, context, Path.GetFileName(file));
        }

        private View Create(XElement e, Context context, string file)
        {
            string tag = e.Name.LocalName;
            // A merge root has no View type here and throws, while Android's inflater accepts
            // merge when it attaches the layout to a parent.
            if (tag == "include")
            {
                string layout = ((string)e.Attribute("layout") ?? "").Replace("@layout/", "");
                string included = FindResourceFile("layout", layout) ?? throw new InflateException(file + ": no layout/" + layout + " to include");
                View v = Create(XDocument.Load(included).Root, context, Path.GetFileName(included));
                ApplyAttributes(v, e);
                return v;
            }
            // Tags match case-insensitively through m_viewTypes, so a textview tag inflates here,
            // while Android fails to find that class.
            Type type = ViewType(tag) ?? throw new InflateException("Binary XML file " + file + ": Error inflating class " + tag);
            View view;
            try { view = (View)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { context, new XmlAttributeSet(e) }, null); }
            catch (TargetInvocationException ex) { throw new InflateException("Binary XML file " + file + ": Error inflating class " + tag, ex.InnerException); }
            catch (MissingMethodException ex) { throw new InflateException("Binary XML file " + file + ": " + tag + " has no constructor (Context, IAttributeSet)", ex); }
            ApplyAttributes(view, e);
            if (view is ViewGroup group)
            {
                foreach (XElement child in e.Elements()) group.AddView(Create(child, context, file));
            }
            return view;
        }

        private void ApplyAttributes(View view, XElement e)
        {
            string A(string name) => (string)e.Attribute(AndroidNs + name);
            string id = A("id");
            if (id != null)
            {
                string idName = id.Substring(id.IndexOf('/') + 1);
                view.Id = id.StartsWith("@android:id/") && FrameworkIds.TryGetValue(idName, out int fid) ? fid : IdOf(idName);
            }
            int w = Dimension(A("layout_width")), h = Dimension(A("layout_height"));
            if (A("layout_width") != null || A("layout_height") != null || view.LayoutParameters == null)
                view.LayoutParameters = new ViewGroup.LayoutParams(w, h);
            if (view is TextView text)
            {
                if (A("text") != null) text.Text = ResolveText(A("text"));
                if (A("hint") != null) text.Hint = ResolveText(A("hint"));
                string input = A("inputType");
                if (input != null)
                {
                    // Only three inputType values are recognised, by substring: numberPassword
                    // gives plain ClassNumber, and values such as textEmailAddress or phone leave
                    // InputType as it was, whereas Android maps each to its class and variation.
                    if (input.Contains("textPassword")) text.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
                    else if (input.Contains("textVisiblePassword")) text.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationVisiblePassword;
                    else if (input.Contains("number")) text.InputType = Android.Text.InputTypes.ClassNumber;
                }
            }
            if (view is CompoundButton check && A("checked") == "true") check.Checked = true;
            if (view is LinearLayout linear && A("orientation") != null)
                linear.Orientation = A("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            if (view is ImageView image && A("src") != null) image.ImageName = A("src").TrimStart('@');
            // Backgrounds given as #RRGGBB or @color/ are ignored, whereas Android sets them as a
            // ColorDrawable.
            if (A("background") != null && A("background").StartsWith("@drawable/"))
                view.Background = new Android.Graphics.Drawables.Drawable(A("background").Substring(1));
            if (A("enabled") == "false") view.Enabled = false;
            string visibility = A("visibility");
            if (visibility == "gone") view.Visibility = ViewStates.Gone;
            else if (visibility == "invisible") view.Visibility = ViewStates.Invisible;
        }

        private static int Dimension(string value)
        {
            // A view element without layout_width or layout_height gets WrapContent here, whereas
            // Android's inflater throws for it.
            if (value == null || value == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            string number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (!float.TryParse(number, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float n))
                return ViewGroup.LayoutParams.WrapContent;
            bool scaled = value.EndsWith("dp") || value.EndsWith("dip") || value.EndsWith("sp");
            // Truncates and scales sp by density alone: 10.5sp at density 3 gives 31, where
            // Android rounds to 32 and also applies the font scale; px, pt, mm and in are all
            // taken as pixels, unlike Android, which converts the last three.
            return (int)(scaled ? n * Device.Current.Settings.Screen.Density : n);
        }

        private Type ViewType(string tag)
        {
            lock (m_viewTypes)
            {
                if (m_viewTypes.Count == 0)
                {
                    foreach (Type t in typeof(View).Assembly.GetTypes().Concat(SafeTypes(App)).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        m_viewTypes[t.FullName.Replace('+', '.')] = t;
                        if (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views") m_viewTypes[t.Name] = t;
                    }
                }
                if (m_viewTypes.TryGetValue(tag, out Type found)) return found;
                found = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                    .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && string.Equals(t.FullName.Replace('+', '.'), tag, StringComparison.OrdinalIgnoreCase));
                if (found != null) m_viewTypes[tag] = found;
                return found;
            }
        }

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@").Replace("\\?", "?");
        }
    }

    /// <summary>The attributes of one layout element, as handed to a view's constructor.</summary>
    internal sealed class XmlAttributeSet : Android.Util.IAttributeSet
    {
        private readonly XElement m_element;
        public XmlAttributeSet(XElement element) { m_element = element; }
        public int AttributeCount => m_element.Attributes().Count();
        public string GetAttributeValue(string namespaceUri, string name) => (string)m_element.Attribute(XName.Get(name, namespaceUri ?? ""));
    }
}
