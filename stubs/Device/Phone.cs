// The stand-in device: starts the app as Android does when its icon is tapped (the class marked
// [Application], then the one marked [Activity(MainLauncher = true)], found by their attributes), shows
// the screen on top as numbered text lines, and takes taps, typing, the back button and push messages.
// All app code runs on the app's UI thread; after each command the device waits for that work to settle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using AndroidStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    public sealed class Phone
    {
        /// <summary>One line of the screen: its text, and what a tap or typing on it does.</summary>
        public sealed class Line
        {
            public string Text { get; internal set; }
            internal Action Tap;
            internal InputView Input;
            public bool Typeable => Input != null;
        }

        readonly string appAssemblyName;
        List<Line> lines = new List<Line>();
        int crashesShown;

        /// <param name="appAssemblyName">The app's assembly (its manifest attributes say what to start).</param>
        public Phone(string appAssemblyName = "bridavel.Droid") { this.appAssemblyName = appAssemblyName; }

        public static UiThread Ui => Host.Ui;
        /// <summary>Errors that reached the UI thread unhandled since the app started.</summary>
        public IList<Exception> Errors => Host.Crashes;
        public Assembly AppAssembly { get; private set; }

        /// <summary>How long the app must stay quiet before a command counts as done.</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(150);
        /// <summary>How long to wait for async work still pending (it may be waiting for a tap) before the screen is shown.</summary>
        public TimeSpan PendingQuiet { get; set; } = TimeSpan.FromMilliseconds(1500);
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Starts the shop's servers, then the app, and waits until it has settled.</summary>
        public void Start()
        {
            Shop.ShopServer.Start();
            AppAssembly = Assembly.Load(new AssemblyName(appAssemblyName));
            var types = Host.TypesOf(AppAssembly);
            var app = types.FirstOrDefault(t => t.GetCustomAttribute<Android.App.ApplicationAttribute>() != null);
            var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no activity marked [Activity(MainLauncher = true)].");
            try { Host.Launch(app, launcher); }
            catch (TargetInvocationException e) { Host.RecordCrash(e.InnerException); }
            Settle();
        }

        /// <summary>Waits until the app's work has settled (see UiThread.WaitIdle).</summary>
        public void Settle() => Ui.WaitIdle(Quiet, PendingQuiet, MaxWait, () => Dialogs.Top != null);

        // ---- commands

        /// <summary>Runs one command line (tap N, type N text, back, push title|body); returns false for quit.</summary>
        public bool Run(string command, TextWriter output)
        {
            command = (command ?? "").Trim();
            if (command.Length == 0) return true;
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1);
            try
            {
                switch (verb)
                {
                    case "quit": case "exit": return false;
                    case "tap": Tap(ParseNumber(rest)); break;
                    case "type":
                        var sp = rest.IndexOf(' ');
                        Type(ParseNumber(sp < 0 ? rest : rest.Substring(0, sp)), sp < 0 ? "" : rest.Substring(sp + 1));
                        break;
                    case "back": Back(); break;
                    case "push":
                        var bar = rest.IndexOf('|');
                        Push(bar < 0 ? "" : rest.Substring(0, bar).Trim(), bar < 0 ? rest.Trim() : rest.Substring(bar + 1).Trim());
                        break;
                    default: output.WriteLine("Commands: tap N | type N text | back | push title|body | quit"); return true;
                }
            }
            catch (ArgumentException e) { output.WriteLine(e.Message); return true; }
            return true;
        }

        static int ParseNumber(string s)
        {
            if (!int.TryParse(s.Trim(), out var n)) throw new ArgumentException("A line number is needed: " + s);
            return n;
        }

        Line LineAt(int n)
        {
            if (n < 1 || n > lines.Count) throw new ArgumentException("No line " + n + " on the screen.");
            return lines[n - 1];
        }

        /// <summary>Taps the element on line n of the last screen shown (Screen() is read first if none was).</summary>
        public void Tap(int n)
        {
            if (lines.Count == 0) Screen();
            var line = LineAt(n);
            if (line.Tap == null) throw new ArgumentException("Nothing happens on a tap of line " + n + ".");
            OnUi(line.Tap);
            Settle();
        }

        /// <summary>Types text into the entry on line n (it takes focus, gets the text, the keyboard's action key is pressed).</summary>
        public void Type(int n, string text)
        {
            if (lines.Count == 0) Screen();
            var line = LineAt(n);
            if (!line.Typeable) throw new ArgumentException("Line " + n + " takes no typing.");
            OnUi(() => AndroidStandIn.Screen.Type(line.Input, text));
            Settle();
        }

        /// <summary>The back button: a dialog is cancelled; otherwise the activity handles it (popups, modal pages, navigation).</summary>
        public void Back()
        {
            OnUi(() =>
            {
                var dialog = Dialogs.Top;
                if (dialog != null) { Dialogs.Cancel(dialog); return; }
                Host.CurrentActivity?.OnBackPressed();
            });
            Settle();
        }

        /// <summary>A push message arrives: Android creates the app's messaging service (the [Service] class deriving from FirebaseMessagingService) and calls OnMessageReceived on a worker thread.</summary>
        public void Push(string title, string body)
        {
            var service = Host.FindService(typeof(Firebase.Messaging.FirebaseMessagingService))
                ?? throw new ArgumentException("The app has no messaging service.");
            var message = new Firebase.Messaging.RemoteMessage(title, body);
            Host.RunService<Firebase.Messaging.FirebaseMessagingService>(service, s => s.OnMessageReceived(message)).Wait();
            Settle();
        }

        /// <summary>Runs the user's action on the UI thread; an error it throws is the app's crash, shown on the next screen.</summary>
        static void OnUi(Action action)
        {
            try { Ui.Invoke(action); }
            catch (TargetInvocationException e) { Host.RecordCrash(e.InnerException); }
        }

        // ---- the screen

        /// <summary>The screen as text lines ("N  text"), read on the UI thread.</summary>
        public IReadOnlyList<string> Screen()
        {
            var built = Ui.Invoke(() => new ScreenBuilder().Build());
            var extra = new List<Line>();
            List<Exception> newCrashes;
            lock (Host.Crashes) { newCrashes = Host.Crashes.Skip(crashesShown).ToList(); crashesShown = Host.Crashes.Count; }
            foreach (var c in newCrashes) extra.Add(new Line { Text = "!! The app stopped with an error: " + c.GetType().Name + ": " + c.Message });
            lines = extra.Concat(built).ToList();
            return lines.Select((l, i) => (i + 1).ToString().PadLeft(3) + "  " + l.Text).ToList();
        }

        sealed class ScreenBuilder
        {
            readonly List<Line> lines = new List<Line>();

            Action overlayTap;

            /// <summary>For each child of the grid covered by a later, text-less, enabled button: that button.</summary>
            static Dictionary<View, Button> Overlays(Grid grid)
            {
                var result = new Dictionary<View, Button>();
                var kids = grid.Children.ToList();
                for (var i = 0; i < kids.Count; i++)
                {
                    for (var j = kids.Count - 1; j > i; j--)
                    {
                        if (!(kids[j] is Button b) || !b.IsVisible || !b.IsEnabled || !string.IsNullOrEmpty(b.Text) || b.ImageSource != null) continue;
                        int r = Grid.GetRow(kids[i]), c = Grid.GetColumn(kids[i]);
                        int br = Grid.GetRow(b), bc = Grid.GetColumn(b), brs = Grid.GetRowSpan(b), bcs = Grid.GetColumnSpan(b);
                        if (r >= br && r < br + brs && c >= bc && c < bc + bcs) { result[kids[i]] = b; break; }
                    }
                }
                return result;
            }

            void Add(string text, Action tap = null, InputView input = null)
            {
                if (tap == null && input == null) tap = overlayTap;
                if (text == null) return;
                text = text.Replace("\r", "").Replace("\n", " / ").Trim();
                if (text.Length == 0 && input == null) return;
                lines.Add(new Line { Text = text, Tap = tap, Input = input });
            }

            public List<Line> Build()
            {
                foreach (var n in Host.Notifications.Active)
                {
                    var note = n;
                    Add("(notification) " + note, () => Host.Notifications.Tap(note));
                }
                if (Host.Finished) { Add("(the app is closed)"); return lines; }
                foreach (var t in Dialogs.TakeToasts()) Add("(toast) " + t);
                lock (Host.OpenedUris) { foreach (var u in Host.OpenedUris) Add("(opened in the browser) " + u); Host.OpenedUris.Clear(); }

                var dialog = Dialogs.Top;
                if (dialog != null)
                {
                    Add("-- dialog --");
                    if (!string.IsNullOrEmpty(dialog.Title)) Add(dialog.Title);
                    if (!string.IsNullOrEmpty(dialog.Message)) Add(dialog.Message);
                    foreach (var b in dialog.Buttons) { var button = b; Add("[ " + b + " ]", () => Dialogs.Answer(dialog, button)); }
                    return lines;
                }

                var popup = AndroidStandIn.Screen.PageOver;
                if (popup != null) { Add("-- popup --"); Page(popup); return lines; }

                var top = AndroidStandIn.Screen.TopPage;
                if (top == null) { Add("(no page)"); return lines; }
                Page(top);
                return lines;
            }

            void Page(Page page)
            {
                switch (page)
                {
                    case NavigationPage nav:
                        if (nav.CurrentPage != null)
                        {
                            var current = nav.CurrentPage;
                            if (Xamarin.Forms.NavigationPage.GetHasNavigationBar(current) && !(current is NavigationPage) && !(current is TabbedPage) && (!string.IsNullOrEmpty(current.Title) || nav.StackDepth > 1))
                                Add("== " + (current.Title ?? "") + (nav.StackDepth > 1 ? " (back)" : "") + " ==");
                            if (Xamarin.Forms.NavigationPage.GetTitleView(current) is View titleView) View(titleView);
                            Page(current);
                        }
                        return;
                    case TabbedPage tabs:
                        if (tabs.CurrentPage != null) Page(tabs.CurrentPage);
                        for (var i = 0; i < tabs.Children.Count; i++)
                        {
                            var index = i;
                            Add("[tab] " + (tabs.Children[i].Title ?? "") + (tabs.Children[i] == tabs.CurrentPage ? " (selected)" : ""), () => AndroidStandIn.Screen.TapTab(tabs, index));
                        }
                        return;
                    case ContentPage content:
                        if (content.IsBusy) Add("(busy)");
                        View(content.Content);
                        return;
                    default:
                        foreach (var c in ((IElementController)page).LogicalChildren) if (c is View v) View(v);
                        return;
                }
            }

            static string Bracket(string s) => "[ " + s + " ]";

            void View(Element element)
            {
                if (element == null) return;
                if (element is VisualElement ve && (!ve.IsVisible || ve.Opacity <= 0)) return;
                var before = lines.Count;
                switch (element)
                {
                    case Label label:
                        Add(LabelText(label), TapFor(label));
                        return;
                    case Button button:
                        Add(Bracket(ButtonText(button)) + (button.IsEnabled ? "" : " (disabled)"), button.IsEnabled ? Press(button) : null);
                        return;
                    case ImageButton imageButton:
                        Add(Bracket("image " + SourceName(imageButton.Source)), imageButton.IsEnabled ? (Action)(() => { imageButton.SendPressed(); imageButton.SendReleased(); imageButton.SendClicked(); }) : null);
                        return;
                    case Entry entry:
                        Add("Entry: " + InputText(entry.Text, entry.Placeholder, entry.IsPassword), TapFor(entry) ?? (() => AndroidStandIn.Screen.Focus(entry)), entry);
                        return;
                    case Switch sw:
                        Add("Switch: " + (sw.IsToggled ? "on" : "off"), sw.IsEnabled ? (Action)(() => sw.IsToggled = !sw.IsToggled) : null);
                        return;
                    case ActivityIndicator ai:
                        if (ai.IsRunning) Add("(loading...)");
                        return;
                    case WebView web:
                        Add("Web page: " + (web.Source is UrlWebViewSource u ? u.Url : web.Source is HtmlWebViewSource h ? "(html)" : ""));
                        return;
                    case ListView list:
                        ListItems(list);
                        return;
                }
                IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
                if (element is Grid grid)
                {
                    // A grid is read row by row, each row left to right. A button without text laid over other
                    // children (a common way to make an area tappable) takes the taps on what it covers.
                    var overlays = Overlays(grid);
                    foreach (var child in children.OrderBy(c => c is BindableObject b ? Grid.GetRow(b) : 0).ThenBy(c => c is BindableObject b ? Grid.GetColumn(b) : 0).ToList())
                    {
                        if (child is Button ob && overlays.Values.Contains(ob)) { if (!overlays.Any(kv => kv.Value == ob && kv.Key.IsVisible)) View(child); continue; }
                        if (child is View cv && overlays.TryGetValue(cv, out var over))
                        {
                            var saved = overlayTap;
                            overlayTap = Press(over);
                            View(child);
                            overlayTap = saved;
                        }
                        else View(child);
                    }
                    return;
                }
                foreach (var child in children) View(child);
                // An area taken by taps (its own, or a text-less button's laid over it) that shows no text of its own (an image, a frame) still gets a line.
                if (lines.Count == before && element is View view && (HasTap(view) || overlayTap != null && view is Image))
                    Add(Bracket(view is Image img ? "image " + SourceName(img.Source) : "tap area"), TapFor(view));
            }

            /// <summary>A tap on a button: pressed on touch down, released on touch up, then clicked.</summary>
            static Action Press(Button b) => () => { b.SendPressed(); b.SendReleased(); b.SendClicked(); };

            static string SourceName(ImageSource s)
            {
                switch (s)
                {
                    case FileImageSource f: return f.File;
                    case UriImageSource u: return u.Uri?.ToString();
                    case FontImageSource font: return font.Glyph;
                    default: return "";
                }
            }

            static string InputText(string text, string placeholder, bool password)
            {
                if (string.IsNullOrEmpty(text)) return "(" + (placeholder ?? "") + ")";
                return password ? new string('•', text.Length) : text;
            }

            static string LabelText(Label label)
            {
                var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                // Struck-through text (a crossed-off step) is drawn between tildes.
                if (label.TextDecorations.HasFlag(TextDecorations.Strikethrough) && !string.IsNullOrEmpty(text)) text = "~" + text + "~";
                return Transform(text, label.TextTransform);
            }

            static string ButtonText(Button button)
            {
                var text = button.Text ?? "";
                if (text.Length == 0 && button.ImageSource != null) return "image " + SourceName(button.ImageSource);
                if (text.Length == 0) return " " + ExtraTextOf(button) + " ";
                // Android's buttons draw their text in capitals unless told otherwise.
                return button.TextTransform == TextTransform.Lowercase ? text.ToLowerInvariant() : button.TextTransform == TextTransform.None ? text : text.ToUpperInvariant();
            }

            /// <summary>
            /// For a button of a derived type that draws no text of its own: the text properties its type adds
            /// (such as an icon name or a caption that only a renderer would draw), so the line can be told apart.
            /// </summary>
            static string ExtraTextOf(Button button)
            {
                var parts = new List<string>();
                for (var t = button.GetType(); t != null && t != typeof(Button); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                        if (f.FieldType == typeof(BindableProperty) && f.GetValue(null) is BindableProperty bp && bp.ReturnType == typeof(string)
                            && button.GetValue(bp) is string v && v.Trim().Length > 0)
                            parts.Add(bp.PropertyName + ": " + v.Trim());
                return parts.Count == 0 ? "" : "{" + string.Join(", ", parts) + "}";
            }

            static string Transform(string text, TextTransform t) =>
                text == null ? null : t == TextTransform.Uppercase ? text.ToUpperInvariant() : t == TextTransform.Lowercase ? text.ToLowerInvariant() : text;

            static bool HasTap(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

            /// <summary>What a tap on the element does: its own tap gestures, else those of the nearest element around it that has some, else the list row it is in.</summary>
            static Action TapFor(Element element)
            {
                for (var e = element; e != null && !(e is Page); e = e.Parent)
                {
                    if (e is View v && HasTap(v))
                        return () => { foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v); };
                    if (e is Button b && e != element) return Press(b);
                    if (e is Cell || e.Parent is ListView) return RowTap(e);
                }
                return null;
            }

            static readonly ConditionalWeakTable<Element, Action> rowTaps = new ConditionalWeakTable<Element, Action>();
            static Action RowTap(Element e) => rowTaps.TryGetValue(e, out var a) ? a : null;

            void ListItems(ListView list)
            {
                var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                if (list.Header is View header) View(header); else if (list.Header != null) Add(list.Header.ToString());
                const int max = 60;
                if (list.IsGroupingEnabled)
                {
                    var shown = 0;
                    for (var g = 0; g < templated.Count && shown < max; g++)
                    {
                        var group = templated.GetGroup(g);
                        if (group.HeaderContent != null) Cell(group.HeaderContent, null);
                        for (var i = 0; i < group.Count && shown < max; i++, shown++)
                        {
                            var cell = group[i]; int gi = g, ii = i;
                            Cell(cell, () => list.NotifyRowTapped(gi, ii, cell));
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < templated.Count && i < max; i++)
                    {
                        var cell = templated[i]; var index = i;
                        Cell(cell, () => list.NotifyRowTapped(index, cell));
                    }
                    if (templated.Count > max) Add("(" + (templated.Count - max) + " more)");
                }
                if (list.Footer is View footer) View(footer); else if (list.Footer != null) Add(list.Footer.ToString());
            }

            void Cell(Cell cell, Action tap)
            {
                if (tap != null) { rowTaps.Remove(cell); rowTaps.Add(cell, tap); }
                var before = lines.Count;
                switch (cell)
                {
                    case ViewCell vc: if (vc.View != null) { if (tap != null) { rowTaps.Remove(vc.View); rowTaps.Add(vc.View, tap); } View(vc.View); } break;
                    case TextCell tc: Add(tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " - " + tc.Detail), tap); break;
                }
                if (lines.Count == before && tap != null) Add("(row)", tap);
            }
        }
    }
}
