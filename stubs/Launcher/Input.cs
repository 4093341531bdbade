// Stand-in for the user's hands and the device's inputs on Android (no touch screen, keyboard, scanner or Google
// Play services here): one line of standard input is one act - show, tap, type, toggle, pick, back, scan, push,
// wait - done on the host thread as the Android platform would raise it, found by walking the page shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using KeyEvent = Android.Views.KeyEvent;
using KeyEventActions = Android.Views.KeyEventActions;
using Keycode = Android.Views.Keycode;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;

namespace AndroidLauncher
{
    public sealed class Input
    {
        public const string Verbs =
            "  show                  the page shown: title, labels, entries, buttons, switches, pickers, toolbar items, tabs, list rows\n" +
            "  tap NAME              a button, tappable view, toolbar item or tab (NAME: visible text, x:Name or AutomationId)\n" +
            "  tap LIST n | NAME n   row n of the only list, or of the named list (or the element NAME in row n)\n" +
            "  type NAME TEXT        enters TEXT into an entry, editor or search bar and presses the keyboard's action key\n" +
            "  toggle NAME           flips a switch or check box\n" +
            "  pick NAME n           selects item n (or the item with that text) of a picker\n" +
            "  back                  the hardware back button\n" +
            "  scan TEXT             a decoded barcode: to the camera scanner view shown, else typed by the hardware scanner\n" +
            "  push JSON             a Firebase message with that data object\n" +
            "  wait S                waits S seconds\n" +
            "  A name with spaces may be quoted: type \"Email address\" me@example.com";

        private static readonly TimeSpan HostTimeout = TimeSpan.FromSeconds(30);
        private readonly AppHost _host;

        public Input(AppHost host)
        {
            _host = host;
        }

        // What can be done while a dialog covers the page; back cancels the dialog, as on Android.
        private static readonly string[] VerbsBesideDialogs = { "show", "push", "wait" };

        /// <summary>A line that a waiting (non-prompt) dialog does not take as a choice and that is a verb.</summary>
        public static bool IsVerbBeside(DialogRequest dialog, string line)
        {
            var text = line.Trim();
            var verb = text.Split(' ')[0].ToLowerInvariant();
            return dialog.Kind != DialogKind.Prompt && VerbsBesideDialogs.Contains(verb)
                && !dialog.Choices.Any(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Prints the page shown (the `show` verb).</summary>
        public void Show() => OnHost(() =>
        {
            List<string> lines;
            try
            {
                lines = Screen.Read().Describe().ToList();
            }
            catch (Exception ex)
            {
                lines = new List<string> { "[input] could not read the page: " + ex.Message };
            }
            foreach (var line in lines)
                _host.Print(line);
            foreach (var dialog in _host.PendingDialogs)
                _host.Print("  dialog waiting: " + dialog);
        });

        /// <summary>Does what the line says; true when the page may have changed (show it once things settle).</summary>
        public bool Run(string line)
        {
            var text = line.Trim();
            if (text.Length == 0)
                return false;
            var space = text.IndexOf(' ');
            var verb = (space < 0 ? text : text.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : text.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "show":
                        Show();
                        return false;
                    case "tap":
                        return OnHost(() => Tap(rest));
                    case "type":
                        return OnHost(() => Type(rest));
                    case "toggle":
                        return OnHost(() => Toggle(rest));
                    case "pick":
                        return OnHost(() => Pick(rest));
                    case "back":
                        _host.Back();
                        return true;
                    case "scan" when rest.Length > 0:
                        return OnHost(() => Scan(rest));
                    case "push" when rest.Length > 0:
                        return Push(rest);
                    case "wait" when double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                        Thread.Sleep(TimeSpan.FromSeconds(seconds));
                        return true;
                    default:
                        NoElement(text);
                        return false;
                }
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidOperationException)
            {
                _host.Print($"[input] '{text}': {ex.Message}");
                return false;
            }
        }

        /// <summary>Runs an act on the host thread (the UI thread) and waits for it; false when it could not be done.</summary>
        private bool OnHost(Func<bool> act)
        {
            var done = new ManualResetEventSlim();
            var result = false;
            _host.Post(() =>
            {
                try
                {
                    result = act();
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait(HostTimeout);
            return result;
        }

        private void OnHost(Action act) => OnHost(() =>
        {
            act();
            return false;
        });

        /// <summary>The page as the user sees it; null (and a line saying why) when the launcher cannot read it.</summary>
        private Screen Read()
        {
            try
            {
                return Screen.Read();
            }
            catch (Exception ex)
            {
                _host.Print("[input] could not read the page: " + ex.Message);
                return null;
            }
        }

        private void NoElement(string name) => _host.Print($"[input] no element '{name}'");

        private bool Tap(string rest)
        {
            var screen = Read();
            if (screen == null)
                return false;
            var node = Find(screen, rest, n => n.IsTappable);
            if (node != null)
                return Tap(screen, node);

            // A text in a list row: the tap lands on the row.
            var text = Find(screen, rest, n => n.List != null);
            if (text != null)
                return TapRow(text.List, text.Row);

            // tap LIST n / tap NAME n
            if (SplitLast(rest, out var name, out var index))
            {
                var list = FindList(screen, name);
                if (list != null)
                    return TapRow(list, index);
                var inRow = screen.Nodes.FirstOrDefault(n => n.IsTappable && n.Row == index && n.Matches(name));
                if (inRow != null)
                    return Tap(screen, inRow);
            }
            NoElement(rest);
            return false;
        }

        private bool Tap(Screen screen, Node node)
        {
            switch (node.Element)
            {
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    return true;
                case Page tab when tab.Parent is TabbedPage tabbed:
                    tabbed.CurrentPage = tab;
                    return true;
                case VisualElement visual when !visual.IsEnabled:
                    _host.Print($"[input] '{node.Text ?? node.Names.FirstOrDefault()}' is disabled");
                    return false;
                case Button button:
                    // Pressed, Released and Clicked are raised directly on the Xamarin.Forms
                    // button. No touch reaches the Android view, so native touch feedback and
                    // touch listeners on that view do not run, as they would for a real tap.
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return true;
                case ImageButton imageButton:
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    return true;
                case View view:
                    var recognizer = Screen.Taps(view).FirstOrDefault(g => !(g is TapGestureRecognizer tap) || tap.NumberOfTapsRequired <= 1)
                        ?? Screen.Taps(view).First();
                    if (recognizer is TapGestureRecognizer tapRecognizer)
                        tapRecognizer.SendTapped(view);
                    else
                        ((ClickGestureRecognizer)recognizer).SendClicked(view, ButtonsMask.Primary);
                    return true;
                default:
                    NoElement(node.Text);
                    return false;
            }
        }

        private bool TapRow(ListRows list, int index)
        {
            if (index < 0 || index >= list.Items.Count)
            {
                _host.Print($"[input] no row {index} (the list has {list.Items.Count})");
                return false;
            }
            var item = list.Items[index];
            switch (list.Element)
            {
                case SfListView sf:
                    sf.TapItem(item);
                    return true;
                case ListView listView:
                    list.Cells.TryGetValue(index, out var cell);
                    if (listView.IsGroupingEnabled)
                    {
                        var templated = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                        var left = index;
                        for (var g = 0; g < templated.Count; g++)
                        {
                            var count = templated.GetGroup(g).Count;
                            if (left < count)
                            {
                                listView.NotifyRowTapped(g, left, cell);
                                return true;
                            }
                            left -= count;
                        }
                        return false;
                    }
                    listView.NotifyRowTapped(index, cell);
                    return true;
                case SelectableItemsView selectable:
                    // A tap on an item's view reaches its gesture first; otherwise it selects the item.
                    if (list.Views.TryGetValue(index, out var row) && row is View view && Screen.Taps(view).FirstOrDefault() is TapGestureRecognizer tap)
                    {
                        tap.SendTapped(view);
                        return true;
                    }
                    if (selectable.SelectionMode == Xamarin.Forms.SelectionMode.Multiple)
                    {
                        if (!selectable.SelectedItems.Remove(item))
                            selectable.SelectedItems.Add(item);
                    }
                    else if (selectable.SelectionMode == Xamarin.Forms.SelectionMode.Single)
                        selectable.SelectedItem = item;
                    return true;
                default:
                    return false;
            }
        }

        private bool Type(string rest)
        {
            var screen = Read();
            if (screen == null)
                return false;
            if (!SplitName(screen, rest, n => n.IsInput, out var node, out var text))
            {
                NoElement(rest);
                return false;
            }
            var input = (InputView)node.Element;
            if (!input.IsEnabled || input.IsReadOnly)
            {
                _host.Print($"[input] '{node.Names.FirstOrDefault()}' does not take text");
                return false;
            }
            if (text.Length > input.MaxLength)
                text = text.Substring(0, input.MaxLength);
            SetFocused(input, true);
            // The text is set in one assignment, so TextChanged is raised once with the whole
            // text, whereas typing on an Android keyboard changes the text one character at a time
            // and raises TextChanged for each.
            input.Text = text;
            switch (input)
            {
                case Entry entry:
                    // Android's Done: the entry loses focus, then Completed (and ReturnCommand).
                    SetFocused(input, false);
                    entry.SendCompleted();
                    break;
                case SearchBar searchBar:
                    searchBar.OnSearchButtonPressed();
                    SetFocused(input, false);
                    break;
                case Editor editor:
                    // An editor completes when it loses focus.
                    SetFocused(input, false);
                    editor.SendCompleted();
                    break;
            }
            return true;
        }

        private static void SetFocused(VisualElement element, bool focused)
        {
            var key = typeof(VisualElement).GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)?.GetValue(null) as BindablePropertyKey;
            if (key != null)
                ((IVisualElementController)element).SetValueFromRenderer(key, focused);
        }

        private bool Toggle(string rest)
        {
            var screen = Read();
            if (screen == null)
                return false;
            var node = Find(screen, rest, n => n.IsToggle);
            if (node == null)
            {
                NoElement(rest);
                return false;
            }
            if (node.Element is VisualElement visual && !visual.IsEnabled)
            {
                _host.Print($"[input] '{rest}' is disabled");
                return false;
            }
            switch (node.Element)
            {
                case Switch s:
                    s.IsToggled = !s.IsToggled;
                    break;
                case CheckBox c:
                    c.IsChecked = !c.IsChecked;
                    break;
                case View view when node.IsTappable:
                    return Tap(screen, node);
                default:
                    var property = Screen.Property(node.Element.GetType(), "IsChecked");
                    property.SetValue(node.Element, !(Screen.IsOn(node.Element) ?? false));
                    break;
            }
            return true;
        }

        private bool Pick(string rest)
        {
            var screen = Read();
            if (screen == null)
                return false;
            if (!SplitName(screen, rest, n => n.Kind == "picker", out var node, out var choice))
            {
                NoElement(rest);
                return false;
            }
            var picker = (Picker)node.Element;
            var index = int.TryParse(choice, out var number) ? number : picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase)));
            if (index < 0 || index >= picker.Items.Count)
            {
                _host.Print($"[input] no item '{choice}' in '{node.Names.FirstOrDefault()}' ({picker.Items.Count} items)");
                return false;
            }
            if (!picker.IsEnabled)
            {
                _host.Print($"[input] '{node.Names.FirstOrDefault()}' is disabled");
                return false;
            }
            // On Android a tap on a picker opens a dialog to choose from. Here the index is set
            // directly and no dialog is shown.
            picker.SelectedIndex = index;
            return true;
        }

        /// <summary>A decoded barcode: the camera scanner view shown takes it; else the hardware scanner types it (keys, then Enter).</summary>
        private bool Scan(string text)
        {
            var screen = Read();
            if (screen == null)
                return false;
            var scanner = screen.Nodes.Select(n => n.Element).OfType<ZXingScannerView>().FirstOrDefault(s => s.IsScanning);
            if (scanner != null)
            {
                if (!scanner.ScanText(text))
                    _host.Print("[input] the scanner view did not take the code (not analysing)");
                return true;
            }
            var activity = _host.CurrentActivity;
            if (activity == null)
            {
                NoElement("scanner");
                return false;
            }
            foreach (var c in text)
            {
                var code = KeyFor(c);
                activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, code, c));
                activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, code, c));
            }
            activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Enter, '\n'));
            activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Enter, '\n'));
            return true;
        }

        private static Keycode KeyFor(char c)
        {
            if (c >= '0' && c <= '9')
                return Keycode.Num0 + (c - '0');
            if (char.ToUpperInvariant(c) >= 'A' && char.ToUpperInvariant(c) <= 'Z')
                return Keycode.A + (char.ToUpperInvariant(c) - 'A');
            switch (c)
            {
                case ',': return Keycode.Comma;
                case '.': return Keycode.Period;
                case ' ': return Keycode.Space;
                case '-': return Keycode.Minus;
                case '/': return Keycode.Slash;
                default: return Keycode.Unknown;
            }
        }

        private bool Push(string json)
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                throw new FormatException("push takes a JSON object");
            var data = new Dictionary<string, string>();
            foreach (var property in document.RootElement.EnumerateObject())
                data[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
            _host.DeliverPush(data);
            return true;
        }

        /// <summary>The first element (outside list rows first) with that name that fits.</summary>
        private static Node Find(Screen screen, string name, Func<Node, bool> fits)
        {
            name = Unquote(name);
            var candidates = screen.Nodes.Where(n => fits(n) && n.Matches(name)).ToList();
            return candidates.FirstOrDefault(n => n.List == null) ?? candidates.FirstOrDefault();
        }

        private static ListRows FindList(Screen screen, string name)
        {
            name = Unquote(name);
            var named = screen.Lists.FirstOrDefault(l => l.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
            if (named != null || !string.Equals(name, "list", StringComparison.OrdinalIgnoreCase))
                return named;
            return screen.Lists.Count == 1 ? screen.Lists[0] : screen.Lists.FirstOrDefault(l => l.Items.Count > 0 && screen.Lists.Count(o => o.Items.Count > 0) == 1);
        }

        /// <summary>Splits "NAME VALUE" where NAME (quoted, or the shortest run of words) names a fitting element.</summary>
        private static bool SplitName(Screen screen, string rest, Func<Node, bool> fits, out Node node, out string value)
        {
            node = null;
            value = null;
            if (rest.StartsWith("\"", StringComparison.Ordinal))
            {
                var end = rest.IndexOf('"', 1);
                if (end < 0)
                    return false;
                node = Find(screen, rest.Substring(1, end - 1), fits);
                value = rest.Substring(end + 1).TrimStart();
                return node != null;
            }
            var space = -1;
            while ((space = rest.IndexOf(' ', space + 1)) > 0)
            {
                node = Find(screen, rest.Substring(0, space), fits);
                if (node != null)
                {
                    value = rest.Substring(space + 1);
                    return true;
                }
            }
            // The whole line names it: typing nothing clears it.
            node = Find(screen, rest, fits);
            value = "";
            return node != null;
        }

        private static bool SplitLast(string rest, out string name, out int index)
        {
            var space = rest.LastIndexOf(' ');
            name = space < 0 ? null : rest.Substring(0, space).Trim();
            index = -1;
            return space > 0 && int.TryParse(rest.Substring(space + 1), out index);
        }

        private static string Unquote(string name)
        {
            name = name.Trim();
            return name.Length >= 2 && name[0] == '"' && name[name.Length - 1] == '"' ? name.Substring(1, name.Length - 2) : name;
        }
    }
}
