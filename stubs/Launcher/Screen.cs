// Stand-in for what the user sees on the Android screen (no rendering here): walks the Forms visual tree of the
// page shown (containers, content views, layouts, scroll views, lists and their item templates) and lists what
// can be seen and touched - title, labels, entries, buttons, switches, pickers, toolbar items, tabs, list rows -
// each with the names it can be addressed by (visible text, x:Name, AutomationId).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;

namespace AndroidLauncher
{
    /// <summary>Something on screen the user can see or touch.</summary>
    internal sealed class Node
    {
        public Element Element { get; set; }

        /// <summary>label, button, entry, editor, searchbar, switch, checkbox, picker, toolbar, tab, scanner, or the view's type for a tappable view.</summary>
        public string Kind { get; set; }

        public string Text { get; set; }

        public List<string> Names { get; } = new List<string>();

        /// <summary>The list row it sits in; null outside lists.</summary>
        public ListRows List { get; set; }

        public int Row { get; set; } = -1;

        public bool IsInput => Kind == "entry" || Kind == "editor" || Kind == "searchbar";

        public bool IsToggle => Kind == "switch" || Kind == "checkbox";

        public bool IsTappable { get; set; }

        public bool Matches(string name) => Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A list on screen: its rows (items) and how a tap on a row reaches it.</summary>
    internal sealed class ListRows
    {
        public Element Element { get; set; }

        public List<string> Names { get; } = new List<string>();

        public List<object> Items { get; } = new List<object>();

        public Dictionary<int, Element> Views { get; } = new Dictionary<int, Element>();

        public Dictionary<int, Cell> Cells { get; } = new Dictionary<int, Cell>();

        public Func<object, int> IndexOf { get; set; }
    }

    internal sealed class Screen
    {
        private const int MaxRowsShown = 40;

        // CollectionView has no renderer here to make item views: made once per item, as the platform would recycle them.
        private static readonly ConditionalWeakTable<object, View> ItemViews = new ConditionalWeakTable<object, View>();

        private readonly Dictionary<object, string> _names = new Dictionary<object, string>();

        private Screen()
        {
        }

        public Page Page { get; private set; }

        public List<Page> Pages { get; private set; }

        public List<Node> Nodes { get; } = new List<Node>();

        public List<ListRows> Lists { get; } = new List<ListRows>();

        /// <summary>Reads the screen; call on the host thread.</summary>
        public static Screen Read()
        {
            var screen = new Screen { Pages = FormsHost.ShownPages.ToList() };
            screen.Page = screen.Pages.LastOrDefault();
            if (screen.Page == null)
                return screen;
            foreach (var page in screen.Pages)
            {
                screen.Scope(page);
                if (page is TabbedPage tabbed)
                    foreach (var child in tabbed.Children)
                        screen.Nodes.Add(screen.Named(new Node { Element = child, Kind = "tab", Text = child.Title, IsTappable = true }, child.Title));
            }
            foreach (var page in screen.Pages)
                foreach (var item in page.ToolbarItems)
                    screen.Nodes.Add(screen.Named(new Node { Element = item, Kind = "toolbar", Text = item.Text, IsTappable = true }, item.Text));
            screen.Walk(screen.Page, null, -1, false, null);
            screen.NameWrapped(screen.Page);
            return screen;
        }

        /// <summary>The lines `show` prints.</summary>
        public IEnumerable<string> Describe()
        {
            if (Page == null)
            {
                yield return "[show] no page";
                yield break;
            }
            var title = Pages.AsEnumerable().Reverse().Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
            yield return $"[show] {Page.GetType().Name} | title: {title}";
            // Unnamed views without text (a tappable grid around nothing readable) cannot be told apart or addressed.
            foreach (var node in Nodes.Where(n => n.List == null && (n.Names.Count > 0 || n.IsInput || n.IsToggle || n.Kind == "picker" || n.Kind == "webview")))
                yield return "  " + Describe(node);
            foreach (var list in Lists)
            {
                yield return $"  list {Quote(list.Names)}: {list.Items.Count} rows";
                foreach (var index in Enumerable.Range(0, Math.Min(list.Items.Count, MaxRowsShown)))
                {
                    var inRow = Nodes.Where(n => n.List == list && n.Row == index).ToList();
                    var text = RowText(list, index, inRow);
                    var parts = inRow.Where(n => n.Kind != "label").Select(Describe).ToList();
                    yield return $"    [{index}] {text}" + (parts.Count > 0 ? "  {" + string.Join("; ", parts) + "}" : "");
                }
                if (list.Items.Count > MaxRowsShown)
                    yield return $"    ... {list.Items.Count - MaxRowsShown} more rows";
            }
        }

        private string RowText(ListRows list, int index, List<Node> inRow)
        {
            var texts = inRow.Where(n => n.Kind == "label" || (n.IsTappable && n.Kind != "button")).Select(n => n.Text).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            if (list.Cells.TryGetValue(index, out var cell) && cell is TextCell textCell)
                texts.InsertRange(0, new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t)));
            if (texts.Count == 0)
            {
                var item = list.Items[index];
                var text = item?.ToString();
                return text == null || text == item.GetType().FullName ? "(" + item?.GetType().Name + ")" : text;
            }
            return string.Join(" | ", texts.Distinct());
        }

        private static string Describe(Node node)
        {
            var e = node.Element;
            var disabled = e is VisualElement v && !v.IsEnabled ? " (disabled)" : e is MenuItem m && !m.IsEnabled ? " (disabled)" : "";
            var names = node.Names.Where(n => n != node.Text).Distinct().ToList();
            var named = names.Count > 0 ? " [" + string.Join(", ", names) + "]" : "";
            switch (node.Kind)
            {
                case "entry":
                case "editor":
                case "searchbar":
                    var input = (InputView)e;
                    // The entry's Text is printed as it is, even when the entry is a password
                    // field. A real Android entry with IsPassword set shows masking dots instead
                    // of the characters.
                    return $"{node.Kind}{named} placeholder: \"{input.Placeholder}\" text: \"{input.Text}\"{disabled}";
                case "switch":
                case "checkbox":
                    return $"{node.Kind} \"{node.Text}\"{named} {(IsOn(e) == true ? "on" : "off")}{disabled}";
                case "picker":
                    var picker = (Picker)e;
                    // All picker items (up to MaxRowsShown = 40) appear inline next to the
                    // selection. A real Android picker shows its items only in a dialog that opens
                    // after a tap.
                    var items = picker.Items.Select((item, i) => $"[{i}] {item}").Take(MaxRowsShown);
                    return $"picker \"{picker.Title}\"{named} selected: {picker.SelectedIndex} \"{(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}\" items: {string.Join("  ", items)}{disabled}";
                case "tab":
                    var selected = (e.Parent is TabbedPage tabs && tabs.CurrentPage == e) || Value(e, "IsSelected") as bool? == true ? " (selected)" : "";
                    return $"tab \"{node.Text}\"{named}{selected}";
                case "scanner":
                    return $"scanner{named} scanning: {((ZXingScannerView)e).IsScanning}";
                default:
                    return $"{node.Kind} \"{node.Text}\"{named}{disabled}";
            }
        }

        private static string Quote(List<string> names) => names.Count > 0 ? "[" + string.Join(", ", names) + "]" : "(unnamed)";

        public static bool? IsOn(Element e)
        {
            switch (e)
            {
                case Switch s: return s.IsToggled;
                case CheckBox c: return c.IsChecked;
                default:
                    return Value(e, "IsChecked") as bool?;
            }
        }

        private void Walk(Element e, ListRows list, int row, bool inTappable, SfListView sfList)
        {
            // Only IsVisible is checked here, so a view with zero opacity or zero size, or one
            // that is clipped, covered by another view or scrolled out of sight, is still listed
            // as seen. On a real Android screen the user could not see such a view.
            if (e is VisualElement visual && !visual.IsVisible)
                return;
            Scope(e);

            // An SfListView row: its template view in a tappable container.
            if (sfList != null && e is ContentView container && container.Content != null && !(e is SfListView))
            {
                var index = IndexIn(sfList, container.Content.BindingContext);
                if (index >= 0 && !Equals(container.BindingContext, container.Content.BindingContext))
                {
                    var rows = Lists.Last(l => l.Element == sfList);
                    rows.Views[index] = container.Content;
                    Walk(container.Content, rows, index, false, null);
                    return;
                }
            }

            switch (e)
            {
                case SfListView sf:
                    var sfRows = AddList(sf, sf.DataSource?.DisplayItems?.Cast<object>() ?? Enumerable.Empty<object>());
                    foreach (var child in Children(sf))
                        Walk(child, list, row, inTappable, sf);
                    return;
                case ListView listView:
                    WalkListView(listView);
                    return;
                case ItemsView itemsView:
                    WalkItemsView(itemsView);
                    return;
            }

            var node = Classify(e);
            // A label inside a tappable view names that view, unless it takes taps itself (a tab header in a popup).
            if (node != null && !(inTappable && node.Kind == "label" && !node.IsTappable))
            {
                node.List = list;
                node.Row = row;
                Nodes.Add(node);
            }
            else if (node != null && inTappable)
            {
                // A label inside a tappable view: its text names the tappable one.
                var owner = Nodes.LastOrDefault(n => n.IsTappable && IsAncestor(n.Element, e));
                if (owner != null && !string.IsNullOrWhiteSpace(node.Text))
                {
                    owner.Names.Add(node.Text.Trim());
                    if (string.IsNullOrEmpty(owner.Text) || owner.Text.StartsWith("image:", StringComparison.Ordinal))
                        owner.Text = node.Text.Trim();
                    else if (!owner.Text.Contains(node.Text.Trim()))
                        owner.Text += " " + node.Text.Trim();
                }
            }
            var tappable = inTappable || node?.IsTappable == true;
            foreach (var child in Children(e))
                Walk(child, list, row, tappable, sfList);
        }

        private static IEnumerable<Element> Children(Element e) => ((IElementController)e).LogicalChildren.ToList();

        private static bool IsAncestor(Element ancestor, Element e)
        {
            for (var p = e.Parent; p != null; p = p.Parent)
                if (p == ancestor)
                    return true;
            return false;
        }

        private static int IndexIn(SfListView sf, object item)
        {
            if (item == null || sf.DataSource?.DisplayItems == null)
                return -1;
            return sf.DataSource.DisplayItems.IndexOf(item);
        }

        private ListRows AddList(Element element, IEnumerable<object> items)
        {
            var rows = new ListRows { Element = element };
            rows.Items.AddRange(items);
            Names(element, rows.Names);
            Lists.Add(rows);
            return rows;
        }

        private void WalkListView(ListView listView)
        {
            foreach (var child in Children(listView))
                Walk(child, null, -1, false, null);
            var templated = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            var items = new List<object>();
            var cells = new List<Cell>();
            if (listView.IsGroupingEnabled)
            {
                for (var g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    for (var i = 0; i < group.Count; i++)
                    {
                        items.Add(group.ListProxy[i]);
                        cells.Add(group[i]);
                    }
                }
            }
            else
            {
                for (var i = 0; i < templated.Count; i++)
                {
                    items.Add(templated.ListProxy[i]);
                    cells.Add(templated[i]);
                }
            }
            var rows = AddList(listView, items);
            // Up to MaxRowsShown * 5 = 200 cells get their views walked and listed, whether or not
            // those rows would be scrolled into view. A real Android ListView realizes only the
            // rows currently on screen.
            for (var i = 0; i < cells.Count && i < MaxRowsShown * 5; i++)
            {
                rows.Cells[i] = cells[i];
                if (cells[i] is ViewCell viewCell && viewCell.View != null)
                {
                    rows.Views[i] = viewCell.View;
                    Walk(viewCell.View, rows, i, false, null);
                }
            }
        }

        private void WalkItemsView(ItemsView itemsView)
        {
            foreach (var child in Children(itemsView))
                Walk(child, null, -1, false, null);
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var rows = AddList(itemsView, items);
            // As with ListView, up to 200 items get a view built from the item template and
            // walked, unlike a real CollectionView, whose renderer builds views only for items
            // scrolled into view.
            for (var i = 0; i < items.Count && i < MaxRowsShown * 5; i++)
            {
                var view = ItemView(itemsView, items[i]);
                if (view == null)
                    continue;
                rows.Views[i] = view;
                Walk(view, rows, i, false, null);
            }
        }

        private static View ItemView(ItemsView itemsView, object item)
        {
            if (item == null || itemsView.ItemTemplate == null)
                return null;
            if (ItemViews.TryGetValue(item, out var made) && made.Parent == itemsView)
                return made;
            var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
            var content = template?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View;
            if (view == null)
                return null;
            view.BindingContext = item;
            view.Parent = itemsView;
            ItemViews.AddOrUpdate(item, view);
            return view;
        }

        private Node Classify(Element e)
        {
            Node node = null;
            switch (e)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    node = new Node { Kind = "label", Text = text, IsTappable = Taps(label).Any() };
                    break;
                case Button button:
                    node = new Node { Kind = "button", Text = button.Text, IsTappable = true };
                    break;
                case ImageButton imageButton:
                    node = new Node { Kind = "button", Text = ImageText(imageButton.Source), IsTappable = true };
                    break;
                case Entry _:
                case Editor _:
                case SearchBar _:
                    var input = (InputView)e;
                    node = new Node { Kind = e.GetType().Name.ToLowerInvariant().Contains("search") ? "searchbar" : e is Editor ? "editor" : "entry" };
                    node.Names.Add(input.Placeholder);
                    break;
                case Switch _:
                    node = new Node { Kind = "switch" };
                    break;
                case CheckBox _:
                    node = new Node { Kind = "checkbox" };
                    break;
                case Picker picker:
                    node = new Node { Kind = "picker", Text = picker.Title };
                    break;
                case ZXingScannerView _:
                    node = new Node { Kind = "scanner" };
                    break;
                case WebView web:
                    node = new Node { Kind = "webview", Text = WebText(web) };
                    break;
                case View view when IsToggleView(view):
                    node = new Node { Kind = e.GetType().Name.IndexOf("Switch", StringComparison.OrdinalIgnoreCase) >= 0 ? "switch" : "checkbox", Text = Value(e, "Text") as string, IsTappable = Taps(view).Any() };
                    break;
                case View view when Taps(view).Any():
                    var kind = e.GetType().Name.IndexOf("Button", StringComparison.OrdinalIgnoreCase) >= 0 ? "button" : IsTab(e.GetType()) ? "tab" : e.GetType().Name.ToLowerInvariant();
                    node = new Node { Kind = kind, Text = Value(e, "Text") as string, IsTappable = true };
                    if (string.IsNullOrEmpty(node.Text) && e is Image image)
                        node.Text = ImageText(image.Source);
                    break;
            }
            if (node == null)
                return null;
            node.Element = e;
            return Named(node, node.Text);
        }

        /// <summary>What a web view shows: its HTML as text, or the address it loads.</summary>
        private static string WebText(WebView web)
        {
            switch (web.Source)
            {
                case HtmlWebViewSource html:
                    // The web view is represented only by its HTML text, stripped of tags and
                    // capped at 300 characters. No page is rendered and no script runs, so content
                    // that a real WebView would build with script is missing.
                    var text = System.Text.RegularExpressions.Regex.Replace(html.Html ?? "", "<[^>]*>", " ");
                    text = System.Text.RegularExpressions.Regex.Replace(System.Net.WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
                    return text.Length > 300 ? text.Substring(0, 300) + "..." : text;
                case UrlWebViewSource url:
                    return "url: " + url.Url;
                default:
                    return Value(web, "Uri") is string uri && uri.Length > 0 ? "url: " + uri : "";
            }
        }

        /// <summary>The most derived public instance property of that name (a control may hide its base's with `new`).</summary>
        public static PropertyInfo Property(Type type, string name) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderByDescending(p => Depth(p.DeclaringType))
                .FirstOrDefault();

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
                depth++;
            return depth;
        }

        /// <summary>A property's value, null when the control has none or its getter fails.</summary>
        private static object Value(object target, string name)
        {
            try
            {
                return Property(target.GetType(), name)?.GetValue(target);
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }

        /// <summary>A tab header of a tab view (its item type or one it derives from is a TabViewItem / SfTabItem).</summary>
        private static bool IsTab(Type type)
        {
            for (; type != null; type = type.BaseType)
                if (type.Name == "TabViewItem" || type.Name == "SfTabItem")
                    return true;
            return false;
        }

        private static string ImageText(ImageSource source) => source is FileImageSource file && !string.IsNullOrEmpty(file.File) ? "image:" + file.File : null;

        /// <summary>Checkable stand-in controls (a check box, radio button or switch with IsChecked and no Clicked).</summary>
        private static bool IsToggleView(View view)
        {
            var type = view.GetType();
            var isChecked = Property(type, "IsChecked");
            return isChecked != null && (isChecked.PropertyType == typeof(bool) || isChecked.PropertyType == typeof(bool?))
                && type.GetEvents().All(ev => ev.Name != "Clicked");
        }

        public static IEnumerable<GestureRecognizer> Taps(View view) =>
            view.GestureRecognizers.Where(g => g is TapGestureRecognizer || g is ClickGestureRecognizer).Cast<GestureRecognizer>();

        private Node Named(Node node, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                node.Names.Add(text.Trim());
            Names(node.Element, node.Names);
            node.Names.RemoveAll(string.IsNullOrWhiteSpace);
            return node;
        }

        private void Names(Element e, List<string> names)
        {
            if (_names.TryGetValue(e, out var name))
                names.Add(name);
            if (!string.IsNullOrEmpty(e.AutomationId))
                names.Add(e.AutomationId);
        }

        /// <summary>A named wrapper (a combo box over its picker, an input layout over its entry) names the one control inside it.</summary>
        private void NameWrapped(Page page)
        {
            foreach (var pair in _names.ToList())
            {
                if (!(pair.Key is View wrapper) || Nodes.Any(n => n.Element == wrapper) || Lists.Any(l => l.Element == wrapper))
                    continue;
                var inside = Nodes.Where(n => n.Kind != "label" && IsAncestor(wrapper, n.Element)).ToList();
                if (inside.Count == 1)
                {
                    inside[0].Names.Add(pair.Value);
                    if (Value(wrapper, "Hint") is string hint && !string.IsNullOrEmpty(hint))
                        inside[0].Names.Add(hint);
                }
            }
        }

        /// <summary>Collects the x:Names of the XAML name scope an element roots (pages, templates, XAML views).</summary>
        private void Scope(Element e)
        {
            if (!(NameScope.GetNameScope(e) is NameScope scope))
                return;
            if (ScopeValues?.GetValue(scope) is IDictionary values)
                foreach (DictionaryEntry entry in values)
                    // A XAML control's name for itself (x:Name="This" on its root) is not how its page names it.
                    if (entry.Key != e && !_names.ContainsKey(entry.Key))
                        _names[entry.Key] = (string)entry.Value;
        }

        private static readonly FieldInfo ScopeValues = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
