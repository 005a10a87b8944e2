// Stand-in for the phone's screen and touch: prints what the visible page shows and acts on it as a
// finger would (type, pick, toggle, tap a button, label, row or tab by its x:Name or text, back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace DeviceStandIn
{
    /// <summary>
    /// Builds a fresh list of nodes from the page on screen each time it is asked, by walking its
    /// logical tree. Each node may carry a printed line, a text and a name to match, and a tap
    /// action. Every public member runs through MainThread.Run, so it returns only after the app
    /// has settled. Unlike a real touch screen, a finger here reaches only what the walk turns into
    /// a node, and it finds the node by field name, then by exact text, then by contained text, not
    /// by position.
    /// </summary>
    public static class Screen
    {
        class Node
        {
            public string Line, Text, Name;
            public Element Element;
            public Action Tap;
        }

        public static string Show() => MainThread.Run(() => string.Join(Environment.NewLine, Nodes().Where(n => n.Line != null).Select(n => n.Line)));

        public static void Tap(string target) => MainThread.Run(() => Find(target, n => n.Tap != null).Tap());

        /// <summary>Focuses the entry, types the text a character at a time after what it holds, and leaves it.</summary>
        public static void Type(string target, string text) => MainThread.Run(() =>
        {
            var input = Input<InputView>(target);
            Focus(input, true);
            foreach (var c in text) input.Text = (input.Text ?? "") + c;
            Focus(input, false);
        });

        public static void Clear(string target) => MainThread.Run(() => Input<InputView>(target).Text = "");

        /// <summary>The keyboard's enter key.</summary>
        public static void Enter(string target) => MainThread.Run(() => ((IEntryController)Input<Entry>(target)).SendCompleted());

        public static void Pick(string target, string item) => MainThread.Run(() =>
        {
            var picker = Input<Picker>(target);
            var index = picker.Items.IndexOf(item);
            picker.SelectedIndex = index >= 0 ? index : picker.Items.ToList().FindIndex(i => i.Contains(item));
        });

        public static void Toggle(string target) => MainThread.Run(() =>
        {
            var element = Find(target, n => true).Element;
            var toggle = element as Switch ?? Inside<Switch>(element);
            if (toggle != null) toggle.IsToggled = !toggle.IsToggled;
            else Input<CheckBox>(target).IsChecked = !Input<CheckBox>(target).IsChecked;
        });

        public static void Back() => MainThread.Run(() => Phone.Activity.OnBackPressed());

        /// <summary>One line of the start's input; answers with the screen or what went wrong.</summary>
        public static string Command(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3);
            string Rest(int from) => string.Join(" ", words.Skip(from));
            try
            {
                switch (words[0])
                {
                    case "tap": Tap(Rest(1)); break;
                    case "type": Type(words[1], Rest(2)); break;
                    case "clear": Clear(words[1]); break;
                    case "enter": Enter(words[1]); break;
                    case "pick": Pick(words[1], Rest(2)); break;
                    case "toggle": Toggle(Rest(1)); break;
                    case "back": Back(); break;
                    case "online": Phone.IsConnected = true; break;
                    case "offline": Phone.IsConnected = false; break;
                    case "location":
                        Phone.Location = words.Length > 1 && words[1] != "off"
                            ? words[1].Split(',').Select(p => double.Parse(p, System.Globalization.CultureInfo.InvariantCulture)).ToArray()
                            : null;
                        break;
                    case "show": case "": break;
                    default: return "commands: show, tap TARGET, type NAME TEXT, clear NAME, enter NAME, pick NAME ITEM, toggle TARGET, back, online, offline, location LAT,LON|off";
                }
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
            return Show();
        }

        static void Focus(VisualElement element, bool focused) =>
            ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        static T Input<T>(string target) where T : Element
        {
            var element = Find(target, n => n.Element is T || Inside<T>(n.Element) != null).Element;
            return element as T ?? Inside<T>(element);
        }

        static T Inside<T>(Element element) where T : Element
        {
            if (element is T found) return found;
            if (element is ViewCell cell) return cell.View == null ? null : Inside<T>(cell.View);
            if (element == null) return null;
            foreach (var child in ((IElementController)element).LogicalChildren)
                if (Inside<T>(child) is T inner) return inner;
            return null;
        }

        static Node Find(string target, Func<Node, bool> usable)
        {
            var nodes = Nodes().Where(usable).ToList();
            return nodes.FirstOrDefault(n => n.Name == target)
                ?? nodes.FirstOrDefault(n => string.Equals(n.Text?.Trim(), target, StringComparison.OrdinalIgnoreCase))
                ?? nodes.FirstOrDefault(n => n.Text?.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new InvalidOperationException($"Nothing on screen is named or shows '{target}'.");
        }

        static List<Node> Nodes()
        {
            var list = new List<Node>();
            var main = Application.Current?.MainPage;
            if (main == null) return list;
            if (main.Navigation.ModalStack.Count == 0 && main is TabbedPage tabs)
            {
                list.Add(new Node { Line = "Tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"[{c.Title}]" : c.Title)) });
                foreach (var child in tabs.Children)
                    list.Add(new Node { Text = child.Title, Element = child, Tap = () => tabs.CurrentPage = child });
            }
            var page = Phone.VisiblePage();
            if (!string.IsNullOrEmpty(page.Title)) list.Add(new Node { Line = $"== {page.Title} ==" });
            var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) != null)
                .GroupBy(f => (Element)f.GetValue(page)).ToDictionary(g => g.Key, g => g.First().Name);
            Walk(page, list, names);
            return list;
        }

        static void Add(List<Node> list, Element element, Dictionary<Element, string> names, string line, string text, Action tap = null)
        {
            names.TryGetValue(element, out var name);
            list.Add(new Node { Line = line, Text = text, Name = name ?? element.StyleId, Element = element, Tap = tap });
        }

        static void Walk(Element element, List<Node> list, Dictionary<Element, string> names)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case Label label:
                    var spans = label.FormattedText?.Spans;
                    var text = spans != null ? string.Concat(spans.Select(s => s.Text)) : label.Text;
                    var labelTap = label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (!string.IsNullOrEmpty(text)) Add(list, label, names, text, text, labelTap == null ? (Action)null : () => labelTap.SendTapped(label));
                    foreach (var span in spans ?? Enumerable.Empty<Span>())
                    {
                        var spanTap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                        if (spanTap != null) Add(list, span, names, null, span.Text, () => spanTap.SendTapped(label));
                    }
                    return;
                case Button button:
                    Add(list, button, names, $"({button.Text})", button.Text, () =>
                    {
                        button.SendPressed();
                        if (!button.IsEnabled) return;
                        button.SendReleased();
                        button.SendClicked();
                    });
                    return;
                case Entry entry:
                    Add(list, entry, names, $"[{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]", entry.Placeholder);
                    return;
                case Editor editor:
                    Add(list, editor, names, $"[{editor.Placeholder}: {editor.Text}]", editor.Placeholder);
                    return;
                case Picker picker:
                    Add(list, picker, names, $"<{picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}>", picker.Title);
                    return;
                case DatePicker datePicker:
                    Add(list, datePicker, names, $"<{datePicker.Date:d}>", null);
                    return;
                case Switch toggle:
                    Add(list, toggle, names, toggle.IsToggled ? "(on)" : "(off)", null, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox check:
                    Add(list, check, names, check.IsChecked ? "[x]" : "[ ]", null, () => check.IsChecked = !check.IsChecked);
                    return;
                case ActivityIndicator _:
                    return;
                case ListView listView:
                    WalkList(listView, list, names);
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title)) list.Add(new Node { Line = "# " + section.Title });
                        foreach (var cell in section) WalkCell(cell, list, names);
                    }
                    return;
                case Image image:
                    Add(list, image, names, $"[image {Describe(image.Source)}]", null);
                    return;
                case WebView web:
                    Add(list, web, names, $"[web {(web.Source as UrlWebViewSource)?.Url}]", null);
                    return;
            }
            var source = element.GetType().GetProperty("Source");
            if (element is View && source != null && !(element is Layout))
            {
                Add(list, element, names, $"[{element.GetType().Name} {source.GetValue(element)}]", null);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, list, names);
        }

        static string Describe(ImageSource source) =>
            source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : null;

        static void WalkCell(Cell cell, List<Node> list, Dictionary<Element, string> names)
        {
            Add(list, cell, names, null, null);
            if (cell is ViewCell viewCell && viewCell.View != null) Walk(viewCell.View, list, names);
            else if (cell is TextCell textCell) Add(list, textCell, names, textCell.Text, textCell.Text);
        }

        static void WalkList(ListView listView, List<Node> list, Dictionary<Element, string> names)
        {
            var items = (ITemplatedItemsList<Cell>)listView.TemplatedItems;
            if (!listView.IsGroupingEnabled)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    int index = i;
                    Row(list, items[i], names, () => listView.NotifyRowTapped(index, items[index]));
                }
                return;
            }
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                var header = new List<Node>();
                WalkCell(group.HeaderContent, header, names);
                list.Add(new Node { Line = "# " + string.Join(" ", header.Select(n => n.Line).Where(l => l != null)) });
                for (int i = 0; i < group.Count; i++)
                {
                    int groupIndex = g, index = i;
                    Row(list, group[i], names, () => listView.NotifyRowTapped(groupIndex, index, group[index]));
                }
            }
        }

        /// <summary>A list row is one line; its inner labels and check boxes stay tappable on their own.</summary>
        static void Row(List<Node> list, Cell cell, Dictionary<Element, string> names, Action tap)
        {
            var inner = new List<Node>();
            WalkCell(cell, inner, names);
            var line = string.Join(" | ", inner.Select(n => n.Line).Where(l => !string.IsNullOrEmpty(l)));
            list.Add(new Node { Line = "- " + line, Text = line, Element = cell, Tap = tap });
            foreach (var node in inner) node.Line = null;
            list.AddRange(inner);
        }
    }
}
