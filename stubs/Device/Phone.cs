// Stand-in for the phone: the console device that runs the app. Phone starts the app on the Android
// stand-in, runs one command at a time on the UI thread and renders the screen as text (tests use it too).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidStandIn;

namespace FenreLio.Device
{
    public class Phone
    {
        public const string Help = "commands: screen | tap ID|TEXT (a view, or a web page's link) | type ID TEXT | ime ID | menu ID|home | select ID N | back | swipe [ID]"
            + " | wait [S] | boot | jobs | notify N | drag ID DX | gallery FILE | answer N|cancel | recreate | quit   (ID: an id name, or PARENT/ID)";

        /// <summary>Resources folder of the app (FenreLio.Droid/Resources); found from the exe or the current folder when null.</summary>
        public string ResourcesDir;
        /// <summary>How long each command waits for the UI loop to settle (real time).</summary>
        public TimeSpan Settle = TimeSpan.FromMilliseconds(500);
        public string Home { get; private set; }
        public bool Quitted { get; private set; }
        // toasts, snackbars and outside intents from before the last command are gone from the screen
        int _Toasts, _Snackbars, _Intents;

        public static string DefaultHome
        {
            get { return Environment.GetEnvironmentVariable("FENRELIO_DEVICE_HOME") ?? Path.Combine(Path.GetTempPath(), "fenrelio-device"); }
        }

        /// <summary>Points HOME at the phone's data folder, creates the app's Application and starts its launcher activity.</summary>
        public string Start(string home = null, bool fresh = false)
        {
            Home = Path.GetFullPath(home ?? DefaultHome);
            if (fresh && Directory.Exists(Home))
                Directory.Delete(Home, true);
            // SpecialFolder.Personal is $HOME/Documents here and reads as "" while that folder is missing
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            var appAssembly = typeof(FenreLio.Droid.LoadingActivity).Assembly;
            var appType = appAssembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t)
                && t.GetCustomAttribute<ApplicationAttribute>() != null);
            var res = ResourcesDir ?? FindResources();
            return Run(() => Host.Start(appType, res), false);
        }

        static string FindResources()
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    var r = Path.Combine(d.FullName, "FenreLio.Droid", "Resources");
                    if (Directory.Exists(r))
                        return r;
                }
            throw new DirectoryNotFoundException("FenreLio.Droid/Resources not found: pass --res DIR");
        }

        /// <summary>Runs one command line and returns the screen after it (or the error).</summary>
        public string Do(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return Screen();
            string verb = parts[0].ToLowerInvariant(), arg = parts.Length > 1 ? parts[1].Trim() : "";
            if (verb != "screen")
                UiLoop.Main.Invoke(() => { _Toasts = Host.Toasts.Count; _Snackbars = Host.Snackbars.Count; _Intents = Host.OutsideIntents.Count; });
            switch (verb)
            {
                case "screen": return Screen();
                case "quit": Quitted = true; return "bye";
                case "wait": return Run(() => { }, true, TimeSpan.FromSeconds(arg.Length > 0 ? double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) : 10));
                case "tap": return Run(() => Tap(arg));
                case "type":
                    var ta = arg.Split(new[] { ' ' }, 2);
                    return Run(() => { var e = Edit(ta[0]); e.RequestFocus(); e.Text = ta.Length > 1 ? ta[1] : ""; });
                case "ime":
                    return Run(() =>
                    {
                        var e = Edit(arg);
                        var action = e.ImeOptions & ImeAction.ImeMaskAction;
                        e.OnEditorAction(action == ImeAction.Unspecified || action == ImeAction.None ? ImeAction.Done : action);
                    });
                case "menu": return Run(() => Menu(arg));
                case "select":
                    var sa = arg.Split(' ');
                    return Run(() => Select(Find(sa[0]), int.Parse(sa[sa.Length - 1])));
                case "back": return Run(() => Host.Back());
                case "swipe": return Run(() => Swipe(arg));
                case "boot": return Run(() => Host.SendBoot());
                case "jobs": return Run(() => Host.RunJobs());
                case "notify": return Run(() => Host.TapNotification(int.Parse(arg)));
                case "gallery": return Run(() => Host.AddGalleryImage(Path.GetFullPath(arg)));
                case "answer": return Run(() => Answer(arg), false);
                case "recreate": return Run(() => Host.Recreate());
                case "drag":
                    var da = arg.Split(' ');
                    return Run(() => Drag(Find(da[0]), float.Parse(da[1], System.Globalization.CultureInfo.InvariantCulture)));
                default: return "unknown command '" + verb + "'\n" + Help;
            }
        }

        /// <summary>The gallery, camera or file picker that the app opened answers with gallery picture N (or is cancelled).</summary>
        static void Answer(string arg)
        {
            if (arg == "cancel")
            {
                Host.SetOutsideResult(Android.App.Result.Canceled, null);
                return;
            }
            var picture = Android.Net.Uri.Parse(Android.Provider.MediaStore.Images.Media.ExternalContentUri + "/" + int.Parse(arg));
            var file = Host.GalleryFile(picture) ?? throw new Refused("no picture " + arg + " in the gallery");
            var output = Host.OutsideIntents.LastOrDefault()?.Extras?.GetParcelable(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
            if (output == null)
                Host.SetOutsideResult(Android.App.Result.Ok, new Android.Content.Intent().SetData(picture));
            else
            {   // the camera writes its photo where the app asked (content://AUTHORITY/root/PATH or file://PATH)
                var path = output.ToString();
                File.Copy(file, path.StartsWith("file://") ? path.Substring(7) : path.Substring(path.IndexOf("/root/") + 5), true);
                Host.SetOutsideResult(Android.App.Result.Ok, null);
            }
        }

        string Run(Action action, bool onUi = true, TimeSpan? settle = null)
        {
            string error = null;
            try
            {
                if (onUi)
                    UiLoop.Main.Invoke(action);
                else
                    action();
            }
            catch (Exception ex)
            {
                error = Describe(ex);
            }
            try
            {
                UiLoop.Main.RunUntilIdle(settle ?? Settle);
            }
            catch (Exception ex)
            {
                error = (error == null ? "" : error + "\n") + Describe(ex);
            }
            return error == null ? Screen() : error + "\n" + Screen();
        }

        /// <summary>A command the phone cannot carry out (no such view...): reported without a stack.</summary>
        class Refused : Exception
        {
            public Refused(string message) : base(message) { }
        }

        static string Describe(Exception ex)
        {
            if (ex is Refused)
                return "! " + ex.Message;
            while (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            return "! " + string.Join("\n  ", ex.ToString().Split('\n').Take(8).Select(l => l.TrimEnd()));
        }

        // ---- the screen ----

        /// <summary>What the phone shows: the activity's title and views, an open dialog, the last toast/snackbar, outside intents, notifications.</summary>
        public string Screen()
        {
            return UiLoop.Main.Invoke(() =>
            {
                var sb = new StringBuilder();
                var a = Host.CurrentActivity;
                if (a == null)
                    sb.AppendLine("(no activity: the app is closed)");
                else
                {
                    sb.AppendLine("== " + a.GetType().Name + " \"" + a.Title + "\"");
                    Dump(a.Window.DecorView, sb, 1);
                }
                var d = Host.CurrentDialog;
                if (d != null)
                {
                    sb.AppendLine("-- dialog " + d.GetType().Name);
                    Dump(d.Window.DecorView, sb, 1);
                }
                for (int n = _Toasts; n < Host.Toasts.Count; n++)
                    sb.AppendLine("toast " + n + ": " + Host.Toasts[n]);
                for (int n = _Snackbars; n < Host.Snackbars.Count; n++)
                {
                    var s = Host.Snackbars[n];
                    sb.AppendLine("snackbar " + n + ": " + s.Text + (string.IsNullOrEmpty(s.ActionText) ? "" : " [" + s.ActionText + "]") + (s.IsShown ? "" : " (gone)"));
                }
                for (int n = _Intents; n < Host.OutsideIntents.Count; n++)
                    sb.AppendLine("intent " + n + ": " + Host.OutsideIntents[n].Action + " " + Host.OutsideIntents[n].Data);
                for (int n = 0; n < Host.Notifications.Count; n++)
                    sb.AppendLine("notification " + n + ": " + Host.Notifications[n].Title + " | " + Host.Notifications[n].Text);
                return sb.ToString().TrimEnd();
            });
        }

        void Dump(View v, StringBuilder sb, int depth)
        {
            if (!Shown(v))
                return;
            var line = Line(v);
            if (line != null && (v.Parent is AdapterView || v.Parent is RecyclerView))
            {
                // a list row on one line: its views' lines one after another
                var inner = Visible(v).Skip(1).Where(x => Text(x) != null).Select(x => (IdName(x) == null ? "" : IdName(x) + " ") + Text(x)).ToList();
                sb.Append(' ', depth * 2).AppendLine(line + (inner.Count == 0 ? "" : ": " + string.Join(" | ", inner)));
                return;
            }
            if (line != null)
            {
                sb.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }
            var g = v as ViewGroup;
            if (g != null && !(v is Spinner))
                for (int i = 0; i < g.ChildCount; i++)
                    Dump(g.GetChildAt(i), sb, depth);
        }

        static string IdName(View v)
        {
            if (v.Id <= 0)
                return null;
            var n = ResourceTable.NameOf(v.Id);
            if (n == null)
                return null;
            n = n.StartsWith("id/") ? n.Substring(3) : n.Replace(":id/", ":");
            return string.Equals(n, "android:content", StringComparison.OrdinalIgnoreCase) ? null : n;
        }

        /// <summary>One line for a view that shows something or can be named/tapped, else null.</summary>
        static string Line(View v)
        {
            var id = IdName(v);
            var text = Text(v);
            var row = v.Parent is AdapterView || v.Parent is RecyclerView ? "[" + IndexIn((ViewGroup)v.Parent, v) + "] " : "";
            if (id == null && text == null && !v.Clickable && row.Length == 0)
                return null;
            return row + v.GetType().Name + (id == null ? "" : "#" + id) + (text == null ? "" : " " + text) + (v.Clickable ? " *" : "");
        }

        /// <summary>What the view shows: text, edit field, check state, spinner choice, picture size, page, drawn texts; null if nothing.</summary>
        static string Text(View v)
        {
            string text = null;
            if (v is EditText)
            {
                var e = (EditText)v;
                text = "[" + e.Text + "]" + (string.IsNullOrEmpty(e.Text) && !string.IsNullOrEmpty(e.Hint) ? " hint \"" + e.Hint + "\"" : "");
                var ac = v as AutoCompleteTextView;
                if (ac != null && ac.IsPopupShowing)
                    text += " drop-down: " + string.Join(" | ", Enumerable.Range(0, ac.Adapter.Count).Select(i => i + " " + ac.Adapter.GetItem(i)));
            }
            else if (v is CompoundButton)
                text = (((CompoundButton)v).Checked ? "[x] \"" : "[ ] \"") + ((CompoundButton)v).Text + "\"";
            else if (v is TextView)
                text = string.IsNullOrEmpty(((TextView)v).Text) ? null : "\"" + ((TextView)v).Text + "\"";
            else if (v is Spinner)
            {
                var s = (Spinner)v;
                text = "<" + s.SelectedItemPosition + "/" + s.Count + ": " + s.SelectedItem + ">";
            }
            else if (v is NumberPicker)
                text = "<" + ((NumberPicker)v).Value + ">";
            else if (v is ImageView && ((ImageView)v).Drawable is Android.Graphics.Drawables.BitmapDrawable)
            {
                var b = ((Android.Graphics.Drawables.BitmapDrawable)((ImageView)v).Drawable).Bitmap;
                text = "bitmap " + b.Width + "x" + b.Height;
            }
            else if (v is WebView)
            {   // the page's text, then its links (tap one by its text)
                var w = (WebView)v;
                text = "url " + w.Url + (string.IsNullOrEmpty(w.PageText) ? "" : " \"" + w.PageText.Trim() + "\"") + string.Concat(w.Links.Select(l => " [" + l.Text + "]"));
            }
            else if (v is Android.Support.V7.Widget.Toolbar)
                text = string.IsNullOrEmpty(((Android.Support.V7.Widget.Toolbar)v).Title) ? null : "title \"" + ((Android.Support.V7.Widget.Toolbar)v).Title + "\"";
            else if (!(v is ViewGroup) && v.GetType().Assembly == ResourceTable.App)
            {
                var c = new Android.Graphics.Canvas();
                v.Draw(c);
                text = c.DrawnTexts.Count == 0 ? null : "draws \"" + string.Join("\" \"", c.DrawnTexts) + "\"";
            }
            return text;
        }

        static int IndexIn(ViewGroup g, View v)
        {
            for (int i = 0; i < g.ChildCount; i++)
                if (g.GetChildAt(i) == v)
                    return i;
            return -1;
        }

        // ---- finding views ----

        /// <summary>Where a finger reaches: the open dialog (modal), else the activity.</summary>
        static IEnumerable<View> Roots()
        {
            if (Host.CurrentDialog != null)
                yield return Host.CurrentDialog.Window.DecorView;
            else if (Host.CurrentActivity != null)
                yield return Host.CurrentActivity.Window.DecorView;
        }

        /// <summary>Visible and on the screen (a closed drawer or another pager page lies beside the window, a bar moved below its parent's bottom).</summary>
        static bool Shown(View v)
        {
            if (v.Visibility != ViewStates.Visible)
                return false;
            if (v.TranslationY > 0 && v.Parent is View parent && v.Top + v.TranslationY >= parent.Height)
                return false;
            if (v.Width <= 0)
                return true;
            var p = new int[2];
            v.GetLocationInWindow(p);
            return p[0] + v.Width > 0 && p[0] < v.RootView.Width;
        }

        static IEnumerable<View> Visible(View v, bool onScreen = true)
        {
            if (onScreen ? !Shown(v) : v.Visibility != ViewStates.Visible)
                yield break;
            yield return v;
            var g = v as ViewGroup;
            if (g != null)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var c in Visible(g.GetChildAt(i), onScreen))
                        yield return c;
        }

        /// <summary>The first visible view with that id name ("PARENT/ID" looks inside PARENT), or null.</summary>
        public View FindById(string path)
        {
            return UiLoop.Main.Invoke(() => ById(path));
        }

        static View ById(string path)
        {
            if (path.StartsWith("id/"))
                path = path.Substring(3);
            var names = path.Split('/');
            foreach (var root in Roots())
            {
                var v = root;
                foreach (var n in names)
                {
                    v = Visible(v).Skip(v == root ? 0 : 1).FirstOrDefault(x => IdName(x) == n || n.StartsWith("android:") && string.Equals(IdName(x), n, StringComparison.OrdinalIgnoreCase));
                    if (v == null)
                        break;
                }
                if (v != null)
                    return v;
            }
            return null;
        }

        View Find(string idOrText)
        {
            var v = ById(idOrText);
            if (v != null)
                return v;
            foreach (var match in new Func<string, bool>[] { t => t == idOrText, t => string.Equals(t, idOrText, StringComparison.OrdinalIgnoreCase), t => t.IndexOf(idOrText, StringComparison.OrdinalIgnoreCase) >= 0 })
                foreach (var root in Roots())
                {
                    v = Visible(root).FirstOrDefault(x => x is TextView && !string.IsNullOrEmpty(((TextView)x).Text) && match(((TextView)x).Text.Trim()));
                    if (v != null)
                        return v;
                }
            throw new Refused(Roots().SelectMany(r => Visible(r, false)).Any(x => IdName(x) == idOrText)
                ? "'" + idOrText + "' is off the screen (a closed drawer: menu home; another page: tap its tab)" : "no visible view '" + idOrText + "'");
        }

        EditText Edit(string id)
        {
            var v = Find(id);
            var e = Visible(v).OfType<EditText>().FirstOrDefault();
            if (e == null)
                throw new Refused("'" + id + "' is no edit field");
            return e;
        }

        // ---- actions ----

        void Tap(string idOrText)
        {
            var bar = Host.Snackbars.LastOrDefault();
            if (bar != null && bar.IsShown && Host.CurrentDialog == null && bar.ActionText != null && ById(idOrText) == null
                && string.Equals(bar.ActionText, idOrText, StringComparison.OrdinalIgnoreCase))
            {
                bar.PerformAction();
                return;
            }
            var link = ById(idOrText) != null ? default : Roots().SelectMany(r => Visible(r)).OfType<WebView>()
                .SelectMany(w => w.Links.Where(l => l.Text.Trim() == idOrText).Select(l => (View: w, l.Url))).FirstOrDefault();
            if (link.View != null)
                link.View.FollowLink(link.Url);
            else
                Touch(Find(idOrText));
        }

        /// <summary>A finger's tap at the view's centre: scroll it into its ScrollViews, then Down and Up on the window.</summary>
        static void Touch(View v)
        {
            var p = new int[2];
            var q = new int[2];
            for (var sv = v.Parent as View; sv != null; sv = sv.Parent as View)
                if (sv is ScrollView)
                {
                    v.GetLocationInWindow(p);
                    sv.GetLocationInWindow(q);
                    if (p[1] + v.Height > q[1] + sv.Height || p[1] < q[1])
                        sv.ScrollTo(0, sv.ScrollY + p[1] - q[1]);
                }
            v.GetLocationInWindow(p);
            float x = p[0] + v.Width / 2f, y = p[1] + v.Height / 2f;
            var root = v.RootView;
            // If no view in the window takes the Down, the view's click runs directly, which a
            // real screen would not do.
            if (!root.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0)))
            {
                v.PerformClick();
                return;
            }
            root.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x, y, 0));
        }

        /// <summary>A finger drawn across the view from its centre, DX pixels sideways, in ten moves.</summary>
        static void Drag(View v, float dx)
        {
            var p = new int[2];
            v.GetLocationInWindow(p);
            float x = p[0] + v.Width / 2f, y = p[1] + v.Height / 2f;
            var root = v.RootView;
            root.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            for (int i = 1; i <= 10; i++)
                root.DispatchTouchEvent(MotionEvent.Obtain(0, i * 16, MotionEventActions.Move, x + dx * i / 10, y, 0));
            root.DispatchTouchEvent(MotionEvent.Obtain(0, 176, MotionEventActions.Up, x + dx, y, 0));
        }

        void Select(View v, int n)
        {
            if (v is Spinner)
                ((Spinner)v).SetSelection(n);
            else if (v is AdapterView)
            {
                var list = (AdapterView)v;
                list.PerformItemClick(list.GetChildAt(n), n, list.GetItemIdAtPosition(n));
            }
            else if (v is RecyclerView)
                Touch(((RecyclerView)v).GetChildAt(n));
            else if (v is NumberPicker)
                ((NumberPicker)v).PickValue(n);
            else if (Visible(v).OfType<AutoCompleteTextView>().FirstOrDefault() is AutoCompleteTextView ac)
            {   // item N of the drop-down under the edit field
                ac.SetListSelection(n);
                ac.PerformCompletion();
            }
            else
                throw new Refused(v.GetType().Name + " is no list");
        }

        void Menu(string id)
        {
            int item = id == "home" ? Android.Resource.Id.Home : ResourceTable.IdOf("id", id);
            foreach (var nav in Roots().SelectMany(r => Visible(r, false)).OfType<Android.Support.Design.Widget.NavigationView>())
                if (nav.Menu.FindItem(item) != null)
                {
                    nav.PerformItem(item);
                    return;
                }
            if (!Host.PerformMenuItem(item))
                throw new Refused("no menu item '" + id + "'");
        }

        void Swipe(string id)
        {
            var v = id.Length > 0 ? Find(id) : Roots().SelectMany(r => Visible(r)).OfType<SwipeRefreshLayout>().FirstOrDefault();
            var s = v as SwipeRefreshLayout ?? (v == null ? null : Visible(v).OfType<SwipeRefreshLayout>().FirstOrDefault());
            if (s == null)
                throw new Refused("no pull-to-refresh view '" + id + "'");
            s.PerformRefresh();
        }
    }
}
