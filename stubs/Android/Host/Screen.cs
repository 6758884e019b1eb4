// Part of the plain stand-in of the Android host: the screen print, view lookups, frames and the console loop.
using System;
using System.Collections.Generic;
using StackFrame = System.Diagnostics.StackFrame;
using StackTrace = System.Diagnostics.StackTrace;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;

namespace Android.Host
{
    public sealed partial class AndroidHost
    {
        private volatile bool m_timedOut;

        /// <summary>The screen print: activity, title, menu, visible views, dialogs, then toasts,
        /// intents to other apps and crashes since the last command.</summary>
        public string Screen()
        {
            string text = null;
            Looper.Send(_ => { Frame(); text = Print(); }, null);
            return text;
        }

        /// <summary>One command as typed at the prompt; returns the screen print ("" for quit).</summary>
        public string Execute(string commandLine)
        {
            string line = (commandLine ?? "").Trim();
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (command)
            {
                case "":
                case "screen": break;
                case "tap": Tap(Unquote(rest)); break;
                case "longtap": LongTap(Unquote(rest)); break;
                case "check": Check(Unquote(rest)); break;
                case "type":
                    {
                        SplitTypeArguments(rest, out string target, out string text);
                        Type(target, text);
                        break;
                    }
                case "select":
                    if (words.Length != 2 || !int.TryParse(words[1], out int position)) throw new ArgumentException("usage: select #id N");
                    Select(words[0], position);
                    break;
                case "menu": Menu(Unquote(rest)); break;
                case "back": Back(); break;
                case "touch":
                    if (words.Length != 4 || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ||
                        !float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                        throw new ArgumentException("usage: touch #id down|move|up X Y");
                    Touch(words[0], words[1], x, y);
                    break;
                case "rotate": Rotate(); break;
                case "wait":
                    if (!int.TryParse(rest, out int ms)) throw new ArgumentException("usage: wait MS");
                    MarkCommand();
                    Thread.Sleep(ms);
                    WaitIdle();
                    break;
                case "quit": return "";
                default: throw new ArgumentException("unknown command '" + command + "' (screen, tap, longtap, check, type, select, menu, back, touch, rotate, wait, quit)");
            }
            return Screen();
        }

        /// <summary>The host loop: the first screen, then per line a command and the screen; "quit" or EOF ends.</summary>
        public void RunConsole(TextReader input, TextWriter output)
        {
            bool interactive = input == Console.In && !Console.IsInputRedirected;
            output.WriteLine(Screen());
            output.WriteLine();
            while (true)
            {
                if (interactive) { output.Write("> "); output.Flush(); }
                string line = input.ReadLine();
                if (line == null) break;
                line = line.Trim();
                if (line.Length == 0) continue;
                if (!interactive) output.WriteLine("> " + line);
                if (line == "quit") break;
                string screen;
                try { screen = Execute(line); }
                catch (Exception e)
                {
                    output.WriteLine("!! " + e.Message);
                    screen = Screen();
                }
                output.WriteLine(screen);
                output.WriteLine();
                output.Flush();
            }
        }

        private static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

        /// <summary>"#id TEXT", "\"HINT\" TEXT" or "HINT TEXT" (the longest hint of a showing edit box that fits).</summary>
        private void SplitTypeArguments(string rest, out string target, out string text)
        {
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                if (end < 0) throw new ArgumentException("usage: type #id|HINT TEXT");
                target = rest.Substring(1, end - 1);
                text = Unquote(rest.Substring(end + 1).TrimStart());
                return;
            }
            string hint = null;
            if (!rest.StartsWith("#"))
            {
                List<string> hints = null;
                Looper.Send(_ => hints = EditsInScope().Select(e => e.Hint).Where(h => !string.IsNullOrEmpty(h)).ToList(), null);
                hint = hints.Where(h => rest == h || rest.StartsWith(h + " ")).OrderByDescending(h => h.Length).FirstOrDefault();
            }
            target = hint ?? rest.Split(' ')[0];
            text = Unquote(rest.Length > target.Length ? rest.Substring(target.Length + 1) : "");
        }

        // ---- lookups (UI thread) ----

        private static IEnumerable<View> Visible(View root)
        {
            if (root.Visibility != ViewStates.Visible) yield break;
            yield return root;
            if (root is ViewGroup group)
            {
                foreach (View child in group.Children.ToList())
                    foreach (View v in Visible(child)) yield return v;
            }
        }

        private IEnumerable<View> DialogViews(Dialog dialog)
        {
            if (dialog is AlertDialog alert)
            {
                foreach (int which in new[] { -1, -2, -3 })
                {
                    Button button = alert.GetButton(which);
                    if (button != null && button.Visibility == ViewStates.Visible) yield return button;
                }
            }
            foreach (View v in Visible(dialog.m_panel)) yield return v;
        }

        /// <summary>The views the user can reach: the dialogs (topmost first) or, with none, the activity's.</summary>
        private List<List<View>> Scopes(out string where)
        {
            Activity a = RequireActivity();
            List<Dialog> dialogs = DialogsOf(a);
            if (dialogs.Count > 0)
            {
                where = "in the dialog " + DialogTitle(dialogs.Last());
                return Enumerable.Reverse(dialogs).Select(d => DialogViews(d).ToList()).ToList();
            }
            where = "on the screen of " + a.GetType().Name;
            return new List<List<View>> { Visible(a.m_content).ToList() };
        }

        private View Find(string key)
        {
            foreach (List<View> views in Scopes(out string where))
            {
                View found;
                if (key.StartsWith("#"))
                {
                    found = views.FirstOrDefault(v => IdName(v) == key.Substring(1));
                }
                else
                {
                    found = views.FirstOrDefault(v => v is TextView t && t.Text == key)
                        ?? views.FirstOrDefault(v => v is TextView t && string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase));
                }
                if (found != null) return found;
            }
            Scopes(out string place);
            throw new InvalidOperationException("no '" + key + "' " + place);
        }

        private IEnumerable<EditText> EditsInScope() => Scopes(out _).SelectMany(s => s).OfType<EditText>();

        private View FindEdit(string hint)
        {
            List<EditText> edits = EditsInScope().ToList();
            return edits.FirstOrDefault(e => e.Hint == hint) ?? edits.FirstOrDefault(e => string.Equals(e.Hint, hint, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("no edit box with the hint '" + hint + "'");
        }

        private static IMenuItem MatchTitle(IEnumerable<Android.Views.MenuItem> items, string title)
        {
            List<Android.Views.MenuItem> visible = items.Where(i => i.IsVisible).ToList();
            return visible.FirstOrDefault(i => i.Title == title) ?? visible.FirstOrDefault(i => string.Equals(i.Title, title, StringComparison.OrdinalIgnoreCase));
        }

        private string IdName(View v) => v.Id == View.NoId ? null : Files.Name("Id", v.Id);

        private static string DialogTitle(Dialog d) => d.m_title != null ? Q(d.m_title) : d.Message != null ? Q(d.Message) : "(untitled)";

        // ---- frames: layout pass (sizes) and draw pass (what custom views draw) ----

        private void Frame()
        {
            Activity a = CurrentActivity;
            if (a == null) return;
            ScreenSettings screen = Device.Settings.Screen;
            var roots = new List<View> { a.m_content };
            roots.AddRange(DialogsOf(a).Select(d => (View)d.m_panel));
            foreach (View root in roots)
            {
                LayoutPass(root, screen.WidthPixels, screen.HeightPixels);
                foreach (View v in Visible(root).ToList())
                {
                    if (!v.m_dirty || !v.IsCustomDrawn) continue;
                    v.m_dirty = false;
                    var canvas = new Canvas(v.Width, v.Height);
                    // An exception thrown while drawing is only recorded as a crash for the print,
                    // and the frame goes on with the next view. In Android, an uncaught exception
                    // in onDraw ends the app.
                    try { v.DrawSelf(canvas); }
                    catch (Exception e) { RecordCrash(e); }
                    v.m_lastDrawing = canvas;
                }
            }
        }

        private void LayoutPass(View v, int parentWidth, int parentHeight)
        {
            if (v.Visibility == ViewStates.Gone) return;
            ViewGroup.LayoutParams lp = v.LayoutParameters;
            // A negative size takes the parent's whole size here, for wrap-content as well as
            // match-parent. Android instead measures a wrap-content view to fit its content.
            int width = lp != null && lp.Width >= 0 ? lp.Width : parentWidth;
            int height = lp != null && lp.Height >= 0 ? lp.Height : parentHeight;
            if (v is TextView text && text.m_fixedWidth >= 0) width = text.m_fixedWidth;
            bool changed = true;
            // Exceptions from SetFrame and from the layout call below are likewise only recorded,
            // as with drawing, rather than ending the app as they would in Android.
            try { changed = v.SetFrame(width, height); }
            catch (Exception e) { RecordCrash(e); }
            if (!(v is ViewGroup group)) return;
            foreach (View child in group.Children.ToList()) LayoutPass(child, width, height);
            try { v.CallOnLayout(changed, width, height); }
            catch (Exception e) { RecordCrash(e); }
        }

        // ---- the print (UI thread) ----

        private string Print()
        {
            var lines = new List<string>();
            Activity a = CurrentActivity;
            if (a == null)
            {
                lines.Add("== (no activity: the app has ended)");
            }
            else
            {
                string header = "== " + a.GetType().Name + " " + Q(a.m_actionBar.Title ?? "");
                var menu = new List<string>();
                if (a.m_actionBar.HomeAsUp) menu.Add("up");
                menu.AddRange(a.m_optionsMenu.Items.Where(i => i.IsVisible).Select(i => i.Title));
                if (menu.Count > 0) header += "  menu: " + string.Join(" | ", menu);
                lines.Add(header);
                if (a.m_actionMode != null)
                    lines.Add("== select mode: " + string.Join(" | ", new[] { "up" }.Concat(a.m_actionMode.Items.Where(i => i.IsVisible).Select(i => i.Title))));
                foreach (View child in a.m_content.Children) PrintView(child, "", lines);
                foreach (Dialog d in DialogsOf(a))
                {
                    string h = "== dialog";
                    if (d.m_title != null) h += " " + Q(d.m_title);
                    if (d.Message != null) h += (d.m_title != null ? ":" : "") + " " + Q(d.Message);
                    string buttons = string.Join(" ", DialogViews(d).Where(v => v.m_parent == null).OfType<Button>()
                        .Select(b => "[" + b.Text + "]" + (b.Enabled ? "" : " [disabled]")));
                    if (buttons.Length > 0) h += "  " + buttons;
                    lines.Add(h);
                    foreach (View child in d.m_panel.Children) PrintView(child, "  ", lines);
                }
            }
            lock (m_lock)
            {
                lines.AddRange(m_toasts.Skip(m_toastMark).Select(t => "== toast: " + Q(t)));
                lines.AddRange(m_outside.Skip(m_outsideMark).Select(i => "== outside the app: " + i));
                lines.AddRange(m_crashes.Skip(m_crashMark).Select(e => "== crash: " + CrashText(e)));
            }
            if (m_timedOut) lines.Add("== (still busy after the wait)");
            return string.Join("\n", lines);
        }

        private void PrintView(View v, string indent, List<string> lines)
        {
            if (v.Visibility != ViewStates.Visible) return;
            if (v is AbsListView list)
            {
                lines.Add(indent + Describe(v));
                for (int i = 0; i < list.ChildCount; i++) lines.Add(indent + "  [" + i + "] " + Inline(list.GetChildAt(i)));
                return;
            }
            if (v is LinearLayout linear && linear.Orientation == Orientation.Horizontal && !v.IsCustomDrawn)
            {
                string inline = Inline(v);
                if (inline.Length > 0) lines.Add(indent + inline);
                return;
            }
            string own = Describe(v);
            if (own != null) lines.Add(indent + own);
            if (v is ViewGroup group)
            {
                foreach (View child in group.Children) PrintView(child, indent, lines);
            }
        }

        private string Inline(View root)
        {
            var parts = new List<string>();
            void Collect(View v)
            {
                if (v.Visibility != ViewStates.Visible) return;
                string own = Describe(v);
                if (own != null) parts.Add(own);
                if (v is ViewGroup group && !(v is AdapterView)) foreach (View child in group.Children) Collect(child);
            }
            Collect(root);
            return string.Join("  ", parts);
        }

        /// <summary>One view's content, or null for a plain container.</summary>
        private string Describe(View v)
        {
            string id = IdName(v);
            string tag = id != null ? "#" + id : null;
            string disabled = v.Enabled ? null : "[disabled]";
            string J(params string[] parts) => string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
            switch (v)
            {
                case EditText edit:
                    bool masked = ((int)edit.InputType & 0xff0) == 0x80;
                    return J(tag, "edit " + Q(masked ? new string('*', edit.Text.Length) : edit.Text),
                        edit.Text.Length == 0 && edit.Hint != null ? "hint " + Q(edit.Hint) : null, disabled);
                case CompoundButton check:
                    return J(tag, check.Checked ? "[x]" : "[ ]", check.Text.Length > 0 ? Q(check.Text) : null, disabled);
                case Button button:
                    return J(tag, "[" + button.Text + "]", disabled);
                case TextView text:
                    return text.Text.Length == 0 && tag == null ? null : J(tag, Q(text.Text), Background(v));
                case ImageButton imageButton:
                    return J(tag, "[" + (imageButton.ImageName ?? imageButton.Background?.ToString() ?? "image") + "]", disabled);
                case ImageView image:
                    return image.ImageName == null && tag == null ? null : J(tag, image.ImageName ?? "(no image)");
                case ProgressBar progress:
                    return J(tag, "progress " + progress.Progress + "/" + progress.Max);
                case Spinner spinner:
                    return J(tag, "spinner", spinner.SelectedItem != null ? Q(spinner.SelectedItem.ToString()) : "(empty)",
                        "(" + spinner.SelectedItemPosition + " of " + spinner.Count + ")", disabled);
                case AbsListView list:
                    return J(tag ?? "list", list is GridView grid ? "(" + grid.NumColumns + " columns)" : null, list.Count == 0 ? "(empty)" : null);
                case PlotView plot:
                    return J(tag, PlotSummary(plot));
            }
            if (v.IsCustomDrawn)
            {
                Canvas drawn = v.m_lastDrawing;
                return J(tag ?? v.GetType().Name, drawn != null && !drawn.IsEmpty ? "draws: " + drawn.Summary() : null, Background(v));
            }
            string background = Background(v);
            return background == null ? null : J(tag, background);
        }

        private static string Background(View v) =>
            v.Background is ColorDrawable color && color.Color.A != 0 ? "(background " + color.Color + ")" : null;

        private static string PlotSummary(PlotView plot)
        {
            if (plot.Model == null) return "plot (no model)";
            var parts = new List<string>();
            foreach (Series series in plot.Model.Series)
                parts.Add(series.GetType().Name + (series is DataPointSeries points ? " " + points.Points.Count + " points" : ""));
            foreach (OxyPlot.Axes.Axis axis in plot.Model.Axes)
                parts.Add(axis.Position + " " + N(axis.ActualMinimum) + ".." + N(axis.ActualMaximum));
            return "plot: " + string.Join(", ", parts);
        }

        private static string N(double d) => d.ToString("0.###", CultureInfo.InvariantCulture);

        private static string Q(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        private string CrashText(Exception e)
        {
            StackFrame frame = new StackTrace(e, false).GetFrames()?.FirstOrDefault(f => f.GetMethod()?.DeclaringType?.Assembly == Files.App);
            string where = frame == null ? "" : " (at " + frame.GetMethod().DeclaringType.FullName + "." + frame.GetMethod().Name + ")";
            return e.GetType().Name + ": " + e.Message + where;
        }
    }
}
