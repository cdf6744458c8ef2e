// Stand-in for the phone the client app runs on: starts the app as the device would, shows the current
// screen as text and acts on its controls (by x:Name) the way a user's finger does through the renderers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace AppMobile.Phone
{
    /// <summary>A command the phone cannot carry out (no such control, wrong answer, ...).</summary>
    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    public class Phone
    {
        static readonly MainThread main = new MainThread();
        static readonly InstalledVersion installed = new InstalledVersion();
        static PhoneServices services;
        static Phone active;

        readonly List<object> dialogs = new List<object>();
        readonly List<string> opened = new List<string>(), notes = new List<string>();
        int toastsSeen, idle;
        Page shown, shownMain;

        /// <summary>How long one step may wait for the app (server calls included).</summary>
        public TimeSpan StepTimeout { get; set; } = TimeSpan.FromSeconds(60);

        public Phone(string installedVersion)
        {
            lock (main)
            {
                if (services == null)
                {
                    services = new PhoneServices(main) { UriOpened = uri => active?.opened.Add(uri.ToString()) };
                    Device.PlatformServices = services;
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                    DependencyService.RegisterSingleton<ILocalVersion>(installed);
                    var subscriber = main; // kept alive: MessagingCenter holds its subscribers weakly, a collected one gets no alerts
                    // Alerts, action sheets and prompts are not drawn here: each is queued in
                    // dialogs for Do to answer with typed text, whereas on a device Xamarin.Forms
                    // shows them as native dialogs that the user taps.
                    MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) => active?.dialogs.Add(a));
                    MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (p, a) => active?.dialogs.Add(a));
                    MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (p, a) => active?.dialogs.Add(a));
                    PopupNavigation.Pushed += (s, p) => Enable(p);
                }
            }
            installed.Version = installedVersion;
        }

        static HostUserDialogs Dialogs => UserDialogs.Instance as HostUserDialogs;

        /// <summary>The page on screen (the top of the navigation), under any popups.</summary>
        public Page Page
        {
            get
            {
                Page p = Application.Current?.MainPage;
                if (p == null) return null;
                while (true)
                {
                    if (p.Navigation.ModalStack.Count > 0) p = p.Navigation.ModalStack.Last();
                    else if (p is NavigationPage n && n.CurrentPage != null) p = n.CurrentPage;
                    else return p;
                }
            }
        }
        public IReadOnlyList<PopupPage> Popups => PopupNavigation.PopupStack;
        /// <summary>The open alert, action sheet or prompt (AlertArguments / ActionSheetArguments / PromptArguments), or null.</summary>
        public object Dialog => dialogs.FirstOrDefault();
        public IReadOnlyList<string> Opened => opened;
        /// <summary>The title of the loading dialog shown ("" when it has none), or null.</summary>
        public string Loading => Dialogs?.IsLoading == true ? Dialogs.LoadingTitle ?? "" : null;

        /// <summary>Launches the app: a fresh App as the main page, nothing left over from a previous run.</summary>
        public void Start()
        {
            active = this;
            // Handlers of an earlier run still waiting on its unanswered dialogs never finish: they don't count.
            idle = main.Pending;
            foreach (var p in PopupNavigation.PopupStack.Reverse()) Run(() => PopupNavigation.RemovePageAsync(p, false));
            Dialogs?.HideLoading();
            Dialogs?.ClearToasts();
            shown = shownMain = null;
            Run(() => new App());
        }

        /// <summary>One typed line: the answer to an open dialog, or a command on the screen's controls.</summary>
        public void Do(string line)
        {
            active = this;
            opened.Clear();
            notes.Clear();
            toastsSeen = Dialogs?.Toasts.Count ?? 0;
            if (Dialog != null) { Run(() => Answer(line.Trim())); return; }
            // The text typed keeps its spaces; other arguments are trimmed.
            var m = Regex.Match(line, @"^\s*(\S*)\s*(\S*) ?(.*)$");
            string cmd = m.Groups[1].Value.ToLowerInvariant(), name = m.Groups[2].Value, text = m.Groups[3].Value, arg = text.Trim().Length > 0 ? text.Trim() : null;
            switch (cmd)
            {
                case "type": Run(() => Type(Find(name), text)); break;
                case "tap": Run(() => Tap(name, arg)); break;
                case "pick": Run(() => Find<Picker>(name).SelectedIndex = Index(arg, Find<Picker>(name).Items.Count)); break;
                case "select": Run(() => Select(Find<ListView>(name), arg)); break;
                case "date": Run(() => Find<DatePicker>(name).Date = DateTime.ParseExact(arg ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case "toggle": Run(() => Toggle(Find(name))); break;
                case "search": Run(() => { var s = Find<SearchBar>(name); s.Text = arg ?? ""; s.OnSearchButtonPressed(); }); break;
                case "tab": Run(() => Tab(name)); break;
                case "back": Run(Back); break;
                case "scan": Run(() => Scan((name + " " + text).Trim())); break;
                default: throw new PhoneException("Commands: type <name> <text>, tap <name>, tap <list> <group#>|[row#], pick <name> <i>, select <name> <i>, date <name> <yyyy-MM-dd>, toggle <name>, search <name> <text>, tab <i>, back, scan <text>, quit.");
            }
        }

        /// <summary>Runs action on the main thread, then lets the app settle: handlers finish (or wait on a dialog),
        /// pages appear and disappear as renderers make them. What a handler throws comes out here.</summary>
        public void Run(Action action)
        {
            main.Post(_ => action(), null);
            while (true)
            {
                // The page on top is drawn (platform-enabled) at once, so an alert it raises while loading shows up.
                main.Pump(() => { Enable(Page); return Dialog != null || main.Pending <= idle; }, StepTimeout);
                var page = Page;
                var app = Application.Current?.MainPage;
                if (page == shown) return;
                var (oldPage, oldMain) = (shown, shownMain);
                (shown, shownMain) = (page, app);
                Enable(page);
                main.Post(_ =>
                {
                    if (app != oldMain) { oldMain?.SendDisappearing(); app?.SendAppearing(); }
                    else { oldPage?.SendDisappearing(); page?.SendAppearing(); }
                }, null);
            }
        }

        static void Enable(Page page)
        {
            for (Element e = page; e is Page p; e = e.Parent) p.IsPlatformEnabled = true;
            if (page is MultiPage<Page> multi) foreach (var child in multi.Children) child.IsPlatformEnabled = true;
        }

        /// <summary>The control with this x:Name on the top popup, else on the page.</summary>
        public Element Find(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new PhoneException("Which control? Give its name.");
            Element root = (Element)Popups.LastOrDefault() ?? Page;
            var controls = Controls(root).ToList();
            if (root is Page p) controls.AddRange(p.ToolbarItems);
            return controls.FirstOrDefault(e => e.StyleId == name) ?? controls.OfType<Button>().FirstOrDefault(b => b.Text == name)
                ?? throw new PhoneException($"No control named '{name}' on {root?.GetType().Name}.");
        }

        public T Find<T>(string name) where T : Element =>
            Find(name) as T ?? throw new PhoneException($"'{name}' is not a {typeof(T).Name}.");

        static IEnumerable<Element> Controls(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            yield return e;
            if (e is ListView) yield break;
            foreach (var child in ((IElementController)e).LogicalChildren)
                foreach (var d in Controls(child)) yield return d;
        }

        static int Index(string text, int count)
        {
            if (!int.TryParse(text, out int i) || i < 0 || i >= count) throw new PhoneException($"Give an index from 0 to {count - 1}.");
            return i;
        }

        static void Type(Element e, string text)
        {
            if (!(e is InputView input)) throw new PhoneException($"'{e.StyleId}' takes no text.");
            if (!input.IsEnabled || input.IsReadOnly) throw new PhoneException($"'{e.StyleId}' is read-only.");
            // The whole text is set in one assignment, so TextChanged fires once, while typing on
            // a device changes Text key by key.
            input.Text = text;
        }

        static void Toggle(Element e)
        {
            if (e is Switch s) s.IsToggled = !s.IsToggled;
            else if (e is CheckBox c) c.IsChecked = !c.IsChecked;
            else throw new PhoneException($"'{e.StyleId}' is not a switch.");
        }

        void Tap(string name, string arg)
        {
            Element e;
            try { e = Find(arg == null ? name : name + " " + arg); }
            catch (PhoneException) when (arg != null) { e = Find(name); }
            if (e is VisualElement v && !v.IsEnabled) throw new PhoneException($"'{name}' is disabled.");
            switch (e)
            {
                // Only Clicked is raised here; on a device a finger's tap also raises Pressed and
                // Released around it.
                case Button b: b.SendClicked(); return;
                case ImageButton ib: ib.SendClicked(); return;
                case ToolbarItem t: ((IMenuItemController)t).Activate(); return;
                case ListView list when arg != null && arg.StartsWith("["):
                    // tap <list> [i]: the tappable view (an icon) in row i, rows counted through all groups
                    var rows = Rows(list);
                    if (!(rows[Index(arg.Trim('[', ']'), rows.Count)].cell is ViewCell row && TapOn(row.View))) throw new PhoneException("That row takes no tap.");
                    return;
                case ListView list:
                    ITemplatedItemsList<Cell> groups = list.TemplatedItems;
                    var header = groups.GetGroup(Index(arg, groups.Count)).HeaderContent;
                    if (!(header is ViewCell vc && TapOn(vc.View))) throw new PhoneException("That header takes no tap.");
                    return;
                case View view when TapOn(view): return;
                default: throw new PhoneException($"'{name}' takes no tap.");
            }
        }

        static bool TapOn(View view)
        {
            var taps = Controls(view).OfType<View>().Select(x => (x, x.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())).FirstOrDefault(t => t.Item2.Count > 0);
            foreach (var tap in taps.Item2 ?? new List<TapGestureRecognizer>()) tap.SendTapped(taps.x);
            return taps.x != null;
        }

        /// <summary>The rows of a list, counted through all groups: each with its group and its index in that group.</summary>
        static List<(int group, int index, Cell cell)> Rows(ListView list)
        {
            ITemplatedItemsList<Cell> items = list.TemplatedItems;
            if (!list.IsGroupingEnabled) return items.Select((cell, i) => (0, i, cell)).ToList();
            return Enumerable.Range(0, items.Count).SelectMany(g => items.GetGroup(g).Select((cell, i) => (g, i, cell))).ToList();
        }

        /// <summary>Taps item i of a list (items counted through all groups).</summary>
        static void Select(ListView list, string arg)
        {
            var rows = Rows(list);
            var row = rows[Index(arg, rows.Count)];
            if (list.IsGroupingEnabled) list.NotifyRowTapped(row.group, row.index, row.cell);
            else list.NotifyRowTapped(row.index, row.cell);
        }

        void Tab(string arg)
        {
            if (!(Page is TabbedPage tabs)) throw new PhoneException("This page has no tabs.");
            var old = tabs.CurrentPage;
            tabs.CurrentPage = tabs.Children[Index(arg, tabs.Children.Count)];
            if (old != tabs.CurrentPage) { old.SendDisappearing(); tabs.CurrentPage.SendAppearing(); }
        }

        /// <summary>The device's back button: the top popup first, then the app's navigation.</summary>
        void Back()
        {
            if (Popups.LastOrDefault() is PopupPage popup)
            {
                if (!popup.SendBackButtonPressed()) PopupNavigation.RemovePageAsync(popup);
                return;
            }
            var app = Application.Current.MainPage;
            // When nothing handles the back button, only a note is recorded and the app stays on
            // screen, unlike Android, where an unhandled back button closes the activity.
            if (app.Navigation.ModalStack.Count > 0)
            {
                if (!app.Navigation.ModalStack.Last().SendBackButtonPressed()) app.Navigation.PopModalAsync();
            }
            else if (!app.SendBackButtonPressed()) notes.Add("back leaves the app");
        }

        void Scan(string text)
        {
            if (!(Page is ZXingScannerPage scanner)) throw new PhoneException("The camera is not open.");
            // The text goes straight to the scanner page as its result, with no camera involved.
            if (!scanner.RaiseScanResult(text)) throw new PhoneException("The camera is not scanning.");
        }

        void Answer(string line)
        {
            switch (Dialog)
            {
                case AlertArguments a:
                    bool? result = Same(line, a.Accept) ? true : Same(line, a.Cancel) ? false : (bool?)null;
                    if (result == null) throw new PhoneException("Answer " + string.Join(" or ", new[] { a.Accept, a.Cancel }.Where(b => b != null)) + ".");
                    dialogs.RemoveAt(0);
                    a.SetResult(result.Value);
                    break;
                case ActionSheetArguments s:
                    var buttons = new[] { s.Cancel, s.Destruction }.Concat(s.Buttons).Where(b => b != null).ToList();
                    var chosen = buttons.FirstOrDefault(b => Same(line, b)) ?? throw new PhoneException("Answer one of: " + string.Join(", ", buttons));
                    dialogs.RemoveAt(0);
                    s.SetResult(chosen);
                    break;
                case PromptArguments p:
                    dialogs.RemoveAt(0);
                    p.SetResult(Same(line, p.Cancel) ? null : line);
                    break;
            }
        }

        static bool Same(string a, string b) => b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The screen as text: page, named controls and lists, popups, loading, toasts, dialog, opened links.</summary>
        public string Screen()
        {
            var s = new StringBuilder();
            var page = Page;
            s.AppendLine($"== {page?.GetType().Name}{(string.IsNullOrEmpty(page?.Title) ? "" : ": " + page.Title)} ==");
            if (page == null) return s.ToString();
            foreach (var t in page.ToolbarItems) s.AppendLine($"[toolbar] {t.StyleId ?? t.Text}: {t.Text}");
            if (page is TabbedPage tabs)
            {
                s.AppendLine("tabs: " + string.Join(", ", tabs.Children.Select((c, i) => $"{i} {c.Title}{(c == tabs.CurrentPage ? " *" : "")}")));
                Describe(tabs.CurrentPage, s);
            }
            else Describe(page, s);
            foreach (var popup in Popups) { s.AppendLine($"-- popup {popup.GetType().Name} --"); Describe(popup, s); }
            if (Loading != null) s.AppendLine($"(loading: {Loading})");
            foreach (var toast in Dialogs?.Toasts.Skip(toastsSeen) ?? Enumerable.Empty<string>()) s.AppendLine($"(toast: {toast})");
            foreach (var uri in opened) s.AppendLine($"(opened {uri})");
            foreach (var note in notes) s.AppendLine($"({note})");
            switch (Dialog)
            {
                case AlertArguments a: s.AppendLine($"ALERT [{a.Title}] {a.Message}  -> answer: {string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(x => x != null))}"); break;
                case ActionSheetArguments a: s.AppendLine($"CHOOSE [{a.Title}]  -> answer: {string.Join(" / ", a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(x => x != null))}"); break;
                case PromptArguments a: s.AppendLine($"PROMPT [{a.Title}] {a.Message}  -> type the text, or {a.Cancel}"); break;
            }
            return s.ToString();
        }

        static void Describe(Element root, StringBuilder s)
        {
            foreach (var e in Controls(root).Where(e => (e.StyleId != null || e is Button) && e != root))
            {
                string value = Value(e);
                if (value == null) continue;
                if (e is VisualElement v && !v.IsEnabled) value += " [disabled]";
                s.AppendLine($"{e.StyleId ?? "-"} ({e.GetType().Name}): {value}");
                if (e is ListView list) foreach (var item in Items(list)) s.AppendLine("  " + item);
            }
        }

        static string Value(Element e)
        {
            switch (e)
            {
                case Label l: return Quote(l.FormattedText?.ToString() ?? l.Text) + Taps(l);
                case Entry en when en.IsPassword: return Quote(new string('*', en.Text?.Length ?? 0)) + Hint(en);
                case SearchBar sb: return Quote(sb.Text) + (string.IsNullOrEmpty(sb.Text) ? $" ({sb.Placeholder})" : "");
                case InputView iv: return Quote(iv.Text) + Hint(iv);
                case Button b: return Quote(b.Text);
                case Picker p: return (p.SelectedIndex < 0 ? "-" : $"{p.SelectedIndex} {p.Items[p.SelectedIndex]}") + $"  of [{string.Join(", ", p.Items.Select((x, i) => $"{i} {x}"))}]";
                case DatePicker d: return d.Date.ToString("yyyy-MM-dd");
                case TimePicker t: return t.Time.ToString();
                case Switch sw: return sw.IsToggled ? "on" : "off";
                case CheckBox c: return c.IsChecked ? "checked" : "unchecked";
                case Image i: return ((i.Source as FileImageSource)?.File ?? "image") + Taps(i);
                case ListView lv: return $"{(lv.IsGroupingEnabled ? "groups" : "items")}: {lv.TemplatedItems.Count}";
                case View v when Taps(v) != "": return Taps(v).Trim();
                default: return null;
            }
        }

        static string Quote(string text) => "\"" + (text ?? "").Replace("\n", "\\n").Replace("\r", "") + "\"";
        static string Hint(InputView v) => string.IsNullOrEmpty(v.Text) && !string.IsNullOrEmpty(v.Placeholder) ? $" ({v.Placeholder})" : "";
        static string Taps(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " [tap]" : "";

        static IEnumerable<string> Items(ListView list)
        {
            ITemplatedItemsList<Cell> items = list.TemplatedItems;
            if (!list.IsGroupingEnabled) { for (int i = 0; i < items.Count; i++) yield return $"[{i}] {CellText(items[i])}"; yield break; }
            for (int g = 0, n = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                yield return $"<{g}> {CellText(group.HeaderContent)}";
                foreach (var cell in group) yield return $"  [{n++}] {CellText(cell)}";
            }
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell t: return t.Text + (string.IsNullOrEmpty(t.Detail) ? "" : " - " + t.Detail);
                case SwitchCell sc: return $"{sc.Text}: {(sc.On ? "on" : "off")}";
                case EntryCell ec: return $"{ec.Label}: {ec.Text}";
                case ViewCell vc:
                    return string.Join(" | ", Controls(vc.View).Where(x => !(x is Layout)).Select(x => x is Label l ? l.FormattedText?.ToString() ?? l.Text
                        : x is Button b ? $"({b.Text})" : x is InputView iv ? iv.Text : x is Image i ? (i.Source as FileImageSource)?.File
                        : x is Switch sw ? (sw.IsToggled ? "on" : "off") : null).Where(t => !string.IsNullOrEmpty(t))).Replace("\r", "").Replace("\n", " / ");
                default: return cell?.ToString();
            }
        }
    }
}
