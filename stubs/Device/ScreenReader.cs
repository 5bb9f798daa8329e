// Part of the device stand-in (the Android host's part): reads the screen as text, on the main thread. The
// top page (modal pages first, then the navigation page's current page, the flyout's detail or the open
// flyout, the tab shown) gives the title, the toolbar items and the visible elements of its visual tree;
// whatever covers it (another app, a photo picker, a dialog) is shown instead. The notifications posted
// follow. Everything input can name is numbered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Android.Host;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using AButton = Android.Widget.Button;
using AEditText = Android.Widget.EditText;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace AndroidDevice
{
    internal sealed class ScreenReader
    {
        private const int MaxText = 200;
        private readonly ConditionalWeakTable<ItemsView, List<KeyValuePair<object, View>>> itemViews
            = new ConditionalWeakTable<ItemsView, List<KeyValuePair<object, View>>>();
        private readonly List<ScreenItem> items = new List<ScreenItem>();
        private StringBuilder text;

        public IReadOnlyList<ScreenItem> Items => items;

        /// <summary>
        /// The pages shown from the top page down to the one whose content is on screen.
        /// </summary>
        public static List<Page> ShownPages(Page top)
        {
            var chain = new List<Page>();
            Page page = top;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case IPageContainer<Page> container:
                        page = container.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return chain;
        }

        public string Read(Page top, DeviceOverlay overlay, IReadOnlyList<PostedNotification> notifications, IReadOnlyList<string> toasts)
        {
            items.Clear();
            text = new StringBuilder();

            if (top == null)
            {
                text.AppendLine("(nothing on screen)");
                return text.ToString();
            }

            List<Page> chain = ShownPages(top);
            Page leaf = chain[chain.Count - 1];
            NavigationPage navigation = chain.OfType<NavigationPage>().LastOrDefault();
            bool hasBar = navigation != null && NavigationPage.GetHasNavigationBar(leaf);

            string title = leaf.Title;
            if (string.IsNullOrEmpty(title))
                title = chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
            text.AppendLine("== " + (string.IsNullOrEmpty(title) ? "(no title)" : Clean(title)) + " ==");

            if (overlay != null)
            {
                ReadOverlay(overlay);
            }
            else
            {
                ReadBars(chain, hasBar);
                ReadElementChildren(leaf, 0, false);
            }

            foreach (PostedNotification posted in notifications)
                Add(new ScreenItem { Kind = ScreenItemKind.Notification, Notification = posted }, 0,
                    "Notification: " + Clean(posted.Notification.ContentTitle) + " | " + Clean(posted.Notification.ContentText));
            if (FormsHost.IsBusy)
                text.AppendLine("(busy)");
            foreach (string toast in toasts)
                text.AppendLine("Toast: " + Clean(toast));
            return text.ToString();
        }

        private ScreenItem Add(ScreenItem item, int depth, string line)
        {
            item.Number = items.Count + 1;
            items.Add(item);
            text.Append(new string(' ', depth * 2)).Append('[').Append(item.Number).Append("] ").AppendLine(line);
            return item;
        }

        private void Note(int depth, string line)
        {
            text.Append(new string(' ', depth * 2)).AppendLine(line);
        }

        #region Bars

        private void ReadBars(List<Page> chain, bool hasBar)
        {
            FlyoutPage flyout = chain.OfType<FlyoutPage>().FirstOrDefault();
            var bar = new List<string>();
            if (flyout != null)
            {
                int number = items.Count + 1;
                items.Add(new ScreenItem { Number = number, Kind = ScreenItemKind.FlyoutToggle, Page = flyout });
                bar.Add("[" + number + "] " + (flyout.IsPresented ? "Close menu" : "Menu"));
            }
            if (hasBar)
            {
                var seen = new HashSet<ToolbarItem>();
                foreach (Page page in chain.AsEnumerable().Reverse())
                {
                    foreach (ToolbarItem toolbarItem in page.ToolbarItems)
                    {
                        if (!seen.Add(toolbarItem))
                            continue;
                        int number = items.Count + 1;
                        items.Add(new ScreenItem { Number = number, Kind = ScreenItemKind.ToolbarItem, ToolbarItem = toolbarItem });
                        string name = !string.IsNullOrEmpty(toolbarItem.Text) ? toolbarItem.Text : SourceName(toolbarItem.IconImageSource) ?? "(icon)";
                        bar.Add("[" + number + "] " + Clean(name) + (toolbarItem.Order == ToolbarItemOrder.Secondary ? " (menu)" : "")
                            + (toolbarItem.IsEnabled ? "" : " (disabled)"));
                    }
                }
            }
            if (bar.Count > 0)
                Note(0, "Toolbar: " + string.Join("  ", bar));

            TabbedPage tabbed = chain.OfType<TabbedPage>().LastOrDefault();
            if (tabbed != null)
            {
                var tabs = new List<string>();
                foreach (Page child in tabbed.Children)
                {
                    int number = items.Count + 1;
                    items.Add(new ScreenItem { Number = number, Kind = ScreenItemKind.Tab, Page = child, Element = tabbed });
                    tabs.Add("[" + number + "] " + Clean(child.Title ?? "") + (child == tabbed.CurrentPage ? "*" : ""));
                }
                Note(0, "Tabs: " + string.Join("  ", tabs));
            }
        }

        #endregion

        #region Elements

        private void ReadElementChildren(Element parent, int depth, bool inRow)
        {
            foreach (Element child in ((IElementController)parent).LogicalChildren.ToList())
                ReadElement(child, depth, inRow);
        }

        /// <summary>
        /// Unlike a real screen, this lists every visible element whatever its position, so content
        /// scrolled out of a ScrollView's viewport or clipped by its parent is still read and
        /// numbered.
        /// </summary>
        private void ReadElement(Element element, int depth, bool inRow)
        {
            if (element is Page)
                return;
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            string disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            bool tappable = HasTap(element);

            switch (element)
            {
                case Label label:
                    string labelText = LabelText(label);
                    if (!inRow || tappable || HasSpanTap(label))
                    {
                        if (!string.IsNullOrEmpty(labelText))
                            Add(new ScreenItem { Element = label }, depth, "Label: " + Clean(labelText) + disabled);
                        else if (tappable)
                            Add(new ScreenItem { Element = label }, depth, "Label: (empty)" + disabled);
                    }
                    return;
                case Button button:
                    string buttonText = !string.IsNullOrEmpty(button.Text) ? button.Text : SourceName(button.ImageSource) ?? "(icon)";
                    Add(new ScreenItem { Element = button }, depth, "Button: " + Clean(buttonText) + disabled);
                    return;
                case ImageButton imageButton:
                    Add(new ScreenItem { Element = imageButton }, depth, "ImageButton: " + (SourceName(imageButton.Source) ?? "(image)") + disabled);
                    return;
                case Entry entry:
                    Add(new ScreenItem { Element = entry }, depth, "Entry: " + InputText(entry.Text, entry.IsPassword) + Placeholder(entry.Placeholder) + ReadOnly(entry) + disabled);
                    return;
                case Editor editor:
                    Add(new ScreenItem { Element = editor }, depth, "Editor: " + InputText(editor.Text, false) + Placeholder(editor.Placeholder) + ReadOnly(editor) + disabled);
                    return;
                case SearchBar searchBar:
                    Add(new ScreenItem { Element = searchBar }, depth, "SearchBar: " + InputText(searchBar.Text, false) + Placeholder(searchBar.Placeholder) + disabled);
                    return;
                case Switch toggle:
                    Add(new ScreenItem { Element = toggle }, depth, "Switch: " + (toggle.IsToggled ? "on" : "off") + disabled);
                    return;
                case CheckBox checkBox:
                    Add(new ScreenItem { Element = checkBox }, depth, "CheckBox: " + (checkBox.IsChecked ? "on" : "off") + disabled);
                    return;
                case Picker picker:
                    Add(new ScreenItem { Element = picker }, depth, "Picker: " + PickerText(picker) + disabled);
                    return;
                case DatePicker datePicker:
                    Add(new ScreenItem { Element = datePicker }, depth, "DatePicker: " + datePicker.Date.ToString(string.IsNullOrEmpty(datePicker.Format) ? "d" : datePicker.Format, CultureInfo.CurrentCulture) + disabled);
                    return;
                case TimePicker timePicker:
                    Add(new ScreenItem { Element = timePicker }, depth, "TimePicker: " + DateTime.Today.Add(timePicker.Time).ToString(string.IsNullOrEmpty(timePicker.Format) ? "t" : timePicker.Format, CultureInfo.CurrentCulture) + disabled);
                    return;
                case Slider slider:
                    Add(new ScreenItem { Element = slider }, depth, "Slider: " + slider.Value.ToString(CultureInfo.InvariantCulture) + disabled);
                    return;
                case Stepper stepper:
                    Add(new ScreenItem { Element = stepper }, depth, "Stepper: " + stepper.Value.ToString(CultureInfo.InvariantCulture) + disabled);
                    return;
                case WebView webView:
                    string url = (Platform.GetRenderer(webView) as WebViewRenderer)?.LoadedUrl ?? (webView.Source as UrlWebViewSource)?.Url;
                    // An HTML source shows its text, as a person reads it.
                    if (url == null && webView.Source is HtmlWebViewSource htmlSource && htmlSource.Html != null)
                        url = "(html) " + Clean(System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(htmlSource.Html, @"(<[^>]*>|\s)+", " ")));
                    Add(new ScreenItem { Element = webView }, depth, "WebView: " + (url ?? "(blank)"));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Note(depth, "(loading)");
                    return;
                case ZXingScannerView scanner:
                    Note(depth, scanner.IsScanning ? "(camera scanning: scan <image>)" : "(camera)");
                    return;
                case ListView list:
                    ReadListView(list, depth);
                    return;
                case ItemsView itemsView:
                    ReadItemsView(itemsView, depth);
                    return;
                case Image image:
                    if (tappable)
                        Add(new ScreenItem { Element = image }, depth, "Image: " + (SourceName(image.Source) ?? "(image)") + disabled);
                    return;
            }

            if (tappable)
                Add(new ScreenItem { Element = element }, depth, "Tap area: " + Clean(Summary(element)) + disabled);
            else if (element is VisualElement touchable && touchable.Effects.Count > 0)
                Add(new ScreenItem { Element = element }, depth, "Touch area: " + Clean(Summary(element)) + disabled);
            ReadElementChildren(element, depth, inRow);
        }

        /// <summary>
        /// Every row of the list is read, not only those scrolled into view as on an Android
        /// device, where the list's native view makes rows just for the visible part.
        /// </summary>
        private void ReadListView(ListView list, int depth)
        {
            if (list.HeaderElement != null)
                ReadElement(list.HeaderElement, depth, false);
            if (list.IsPullToRefreshEnabled && ((IListViewController)list).RefreshAllowed)
                Add(new ScreenItem { Kind = ScreenItemKind.PullToRefresh, Element = list }, depth, list.IsRefreshing ? "(refreshing)" : "Pull to refresh");

            ITemplatedItemsList<Cell> templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    ITemplatedItemsList<Cell> group = templated.GetGroup(g);
                    string header = group.HeaderContent != null ? CellText(group.HeaderContent) : null;
                    // A tap goes to the header's view, which may take it (a group that folds).
                    Add(new ScreenItem { Element = (group.HeaderContent as ViewCell)?.View }, depth, "Header: " + Clean(header ?? ""));
                    for (int i = 0; i < group.Count; i++)
                        ReadRow(list, group[i], g, i, depth);
                }
            }
            else
            {
                for (int i = 0; i < templated.Count; i++)
                    ReadRow(list, templated[i], -1, i, depth);
            }

            if (list.FooterElement != null)
                ReadElement(list.FooterElement, depth, false);
        }

        private void ReadRow(ListView list, Cell cell, int groupIndex, int index, int depth)
        {
            if (cell == null)
                return;
            Add(new ScreenItem { Kind = ScreenItemKind.ListRow, Element = list, Cell = cell, GroupIndex = groupIndex, Index = index }, depth,
                "Row: " + Clean(CellText(cell)) + (cell.IsEnabled ? "" : " (disabled)"));
            if (cell is ViewCell viewCell && viewCell.View != null)
                ReadElement(viewCell.View, depth + 1, true);
        }

        private void ReadItemsView(ItemsView itemsView, int depth)
        {
            var structured = itemsView as StructuredItemsView;
            if (structured?.Header != null)
                ReadHeaderOrFooter(structured.Header, depth);

            List<KeyValuePair<object, View>> views = ItemViews(itemsView);
            if (views.Count == 0 && itemsView.EmptyView != null)
            {
                if (itemsView.EmptyView is View emptyView)
                    ReadElement(emptyView, depth, false);
                else
                    Note(depth, Clean(itemsView.EmptyView.ToString()));
            }
            for (int i = 0; i < views.Count; i++)
            {
                View view = views[i].Value;
                if (!view.IsVisible)
                    continue;
                Add(new ScreenItem { Kind = ScreenItemKind.CollectionRow, Element = itemsView, Item = views[i].Key, Index = i }, depth,
                    "Row: " + Clean(Summary(view)));
                ReadElement(view, depth + 1, true);
            }

            if (structured?.Footer != null)
                ReadHeaderOrFooter(structured.Footer, depth);
        }

        private void ReadHeaderOrFooter(object content, int depth)
        {
            if (content is View view)
                ReadElement(view, depth, false);
            else
                Note(depth, Clean(content.ToString()));
        }

        /// <summary>
        /// The view of each item, made from the item template as the collection view's adapter makes
        /// them, kept for the next reading and attached as logical children of the view.
        /// </summary>
        private List<KeyValuePair<object, View>> ItemViews(ItemsView itemsView)
        {
            List<KeyValuePair<object, View>> old = itemViews.GetOrCreateValue(itemsView);
            var current = new List<KeyValuePair<object, View>>();
            var unused = new List<KeyValuePair<object, View>>(old);
            if (itemsView.ItemsSource != null)
            {
                foreach (object item in itemsView.ItemsSource)
                {
                    int found = unused.FindIndex(p => Equals(p.Key, item));
                    if (found >= 0)
                    {
                        current.Add(unused[found]);
                        unused.RemoveAt(found);
                        continue;
                    }
                    View view = CreateItemView(itemsView, item);
                    itemsView.AddLogicalChild(view);
                    current.Add(new KeyValuePair<object, View>(item, view));
                }
            }
            foreach (KeyValuePair<object, View> gone in unused)
                itemsView.RemoveLogicalChild(gone.Value);
            old.Clear();
            old.AddRange(current);
            return current;
        }

        private static View CreateItemView(ItemsView itemsView, object item)
        {
            DataTemplate template = itemsView.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, itemsView);
            object content = template?.CreateContent();
            View view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }

        #endregion

        #region Overlays

        private void ReadOverlay(DeviceOverlay overlay)
        {
            switch (overlay.Kind)
            {
                case DeviceOverlayKind.PhotoPicker:
                    Note(0, "The photo gallery is open" + (overlay.MaxPhotos > 0 ? " (up to " + overlay.MaxPhotos + " photos)" : "")
                        + ": photo <file> [<file> ...] picks, back cancels.");
                    break;
                case DeviceOverlayKind.ExternalActivity:
                    Note(0, DescribeActivity(overlay.Started));
                    break;
                case DeviceOverlayKind.Dialog:
                    ReadDialog(overlay.Dialog);
                    break;
            }
        }

        private static string DescribeActivity(StartedActivity started)
        {
            Android.Content.Intent intent = DeviceScreen.InnerIntent(started.Intent);
            string chooser = started.Intent.Action == Android.Content.Intent.ActionChooser ? " (chosen from: " + started.Intent.GetStringExtra(Android.Content.Intent.ExtraTitle) + ")" : "";
            switch (DeviceScreen.PhotoRequestOf(started))
            {
                case PhotoRequest.Camera:
                    return "The camera is open" + chooser + ": photo <file> takes the picture, back cancels.";
                case PhotoRequest.Gallery:
                    return "The gallery is open" + chooser + ": photo <file> picks a file, back cancels.";
            }
            return "Another app is open" + chooser + ": " + intent.Action
                + (intent.Data != null ? " " + intent.Data : "")
                + (intent.Type != null ? " (" + intent.Type + ")" : "")
                + ". back returns.";
        }

        private void ReadDialog(Dialog dialog)
        {
            var alert = dialog as AlertDialog;
            Note(0, "Dialog: " + Clean(dialog.Title ?? ""));
            if (!string.IsNullOrEmpty(alert?.Message))
                Note(1, Clean(alert.Message));

            if (dialog.ContentView is IVisualElementRenderer renderer && renderer.Element != null)
            {
                if (renderer.Element is Page page)
                    ReadElementChildren(page, 1, false);
                else
                    ReadElement(renderer.Element, 1, false);
            }
            else if (dialog.ContentView != null)
            {
                ReadNativeView(dialog, dialog.ContentView, 1);
            }

            if (alert != null)
            {
                var buttons = new List<string>();
                foreach (var which in new[] { Android.Content.DialogButtonType.Positive, Android.Content.DialogButtonType.Negative, Android.Content.DialogButtonType.Neutral })
                {
                    AButton button = alert.GetButton((int)which);
                    if (button == null)
                        continue;
                    int number = items.Count + 1;
                    items.Add(new ScreenItem { Number = number, Kind = ScreenItemKind.DialogButton, Dialog = dialog, NativeView = button });
                    string hint = which == Android.Content.DialogButtonType.Positive ? " (yes)" : which == Android.Content.DialogButtonType.Negative ? " (no)" : "";
                    buttons.Add("[" + number + "] " + Clean(button.Text ?? "") + hint);
                }
                if (buttons.Count > 0)
                    Note(1, "Buttons: " + string.Join("  ", buttons));
            }
            if (!dialog.IsCancelable && (alert == null || alert.GetButton((int)Android.Content.DialogButtonType.Positive) == null
                && alert.GetButton((int)Android.Content.DialogButtonType.Negative) == null))
                Note(1, "(wait)");
        }

        private void ReadNativeView(Dialog dialog, AView view, int depth)
        {
            if (view.Visibility != Android.Views.ViewStates.Visible)
                return;
            switch (view)
            {
                case IVisualElementRenderer renderer when renderer.Element != null:
                    ReadElement(renderer.Element, depth, false);
                    return;
                case AEditText edit:
                    Add(new ScreenItem { Kind = ScreenItemKind.NativeView, Dialog = dialog, NativeView = edit }, depth,
                        "Edit: \"" + Clean(edit.Text ?? "") + "\"" + Placeholder(edit.Hint));
                    return;
                case AButton button:
                    Add(new ScreenItem { Kind = ScreenItemKind.NativeView, Dialog = dialog, NativeView = button }, depth, "Button: " + Clean(button.Text ?? ""));
                    return;
                case ATextView textView:
                    if (!string.IsNullOrEmpty(textView.Text))
                        Note(depth, Clean(textView.Text));
                    return;
                case AViewGroup group:
                    for (int i = 0; i < group.ChildCount; i++)
                        ReadNativeView(dialog, group.GetChildAt(i), depth);
                    return;
            }
        }

        #endregion

        #region Text

        internal static bool HasTap(Element element)
        {
            return element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired <= 1);
        }

        internal static bool HasSpanTap(Label label)
        {
            return label.FormattedText != null
                && label.FormattedText.Spans.Any(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        internal static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        private static string InputText(string value, bool password)
        {
            if (string.IsNullOrEmpty(value))
                return "\"\"";
            return "\"" + (password ? new string('*', value.Length) : Clean(value)) + "\"";
        }

        private static string Placeholder(string placeholder)
        {
            return string.IsNullOrEmpty(placeholder) ? "" : " (" + Clean(placeholder) + ")";
        }

        private static string ReadOnly(InputView input)
        {
            return input.IsReadOnly ? " (read-only)" : "";
        }

        private static string PickerText(Picker picker)
        {
            IList<string> options = picker.Items;
            int index = picker.SelectedIndex;
            string selected = index >= 0 && index < options.Count ? options[index] : "(none)";
            string result = (string.IsNullOrEmpty(picker.Title) ? "" : Clean(picker.Title) + " = ") + Clean(selected);
            if (options.Count <= 20)
                result += "  [" + string.Join(", ", options.Select((o, i) => i + ":" + Clean(o ?? ""))) + "]";
            else
                result += "  (" + options.Count + " options)";
            return result;
        }

        private static string CellText(Cell cell)
        {
            switch (cell)
            {
                case SwitchCell switchCell:
                    return switchCell.Text + " = " + (switchCell.On ? "on" : "off");
                case EntryCell entryCell:
                    return entryCell.Label + ": " + entryCell.Text;
                case TextCell textCell:
                    return string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " | " + textCell.Detail;
                case ViewCell viewCell:
                    return viewCell.View != null ? Summary(viewCell.View) : "";
            }
            return cell.ToString();
        }

        /// <summary>
        /// The visible texts under the element (or its images' names), joined.
        /// </summary>
        internal static string Summary(Element element)
        {
            var parts = new List<string>();
            CollectTexts(element, parts);
            string summary = string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
            return summary.Length == 0 ? "(" + element.GetType().Name + ")" : summary;
        }

        private static void CollectTexts(Element element, List<string> parts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    parts.Add(LabelText(label));
                    return;
                case Button button:
                    parts.Add(button.Text ?? SourceName(button.ImageSource));
                    return;
                case InputView input:
                    parts.Add(input.Text);
                    return;
                case Image image:
                    parts.Add(SourceName(image.Source));
                    return;
                case Switch toggle:
                    parts.Add(toggle.IsToggled ? "on" : "off");
                    return;
                case Picker picker:
                    parts.Add(picker.SelectedItem?.ToString() ?? (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null));
                    return;
                case DatePicker datePicker:
                    parts.Add(datePicker.Date.ToString(string.IsNullOrEmpty(datePicker.Format) ? "d" : datePicker.Format, CultureInfo.CurrentCulture));
                    return;
                case ListView _:
                case ItemsView _:
                    return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
                CollectTexts(child, parts);
        }

        internal static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return Clean(font.Glyph ?? "");
                case null:
                    return null;
            }
            return "(" + source.GetType().Name + ")";
        }

        /// <summary>
        /// One line, icon-font glyphs (private use characters) as their code, long texts cut.
        /// </summary>
        internal static string Clean(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? "";
            var result = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\r')
                    continue;
                if (c == '\n')
                    result.Append(" / ");
                else if (c >= '\uE000' && c <= '\uF8FF')
                    result.Append("<U+").Append(((int)c).ToString("X4")).Append('>');
                else if (char.IsHighSurrogate(c) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    int code = char.ConvertToUtf32(c, value[i + 1]);
                    if (code >= 0xF0000)
                        result.Append("<U+").Append(code.ToString("X")).Append('>');
                    else
                        result.Append(c).Append(value[i + 1]);
                    i++;
                }
                else if (char.IsControl(c))
                    result.Append(' ');
                else
                    result.Append(c);
            }
            string line = result.ToString().Trim();
            return line.Length > MaxText ? line.Substring(0, MaxText) + "..." : line;
        }

        #endregion
    }
}
