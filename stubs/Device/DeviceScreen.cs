// Part of the device stand-in (the Android host's part): the phone's screen and its user. Start creates the
// launcher activity and runs its lifecycle as Android does; Render reads the screen as text (ScreenReader);
// Do takes one line of input on it, runs it on the main thread as a touch would, and waits until the app
// has settled. The device program and the tests both drive the app through this class.
//
// Input (N is a number shown on the screen):
//   tap N               tap a button, row, group header, toolbar item, tab, tappable text or image, or a
//                       notification (it opens what the app gave it), or focus a field
//   type N <text>       type into an entry, editor, search bar or dialog edit box (then the keyboard's Done)
//   pick N <value>      choose in a picker (index or item text), date picker (date), time picker (time),
//                       switch or check box (on/off); a date or time dialog that the picker's renderer
//                       opens is set and its positive button pressed
//   back                the back key: closes another app, the photo gallery or a dialog, else goes back
//   answer <reply>      answer the dialog: yes, no, a button's text, or the text for its edit box
//   photo <file> ...    give photos to the camera, gallery or photo picker that asks for them
//   scan <image>        show an image to the barcode scanner on screen
//   sign N              draw a stroke (a zigzag) on the signature pad that item N is or lies in
//   drag N x1,y1 x2,y2  put a finger down on item N at x1,y1, move it to x2,y2 and lift it (units from
//                       the item's top left), through the Touch event of the item's native view
//   network off|on      turn the phone's network off or on (on for a new app folder; kept in it, so a
//                       later start finds the phone as it was left)
//   push <title>|<body> [key=value ...]
//                       a push message with that notification and data reaches the app's messaging
//                       service
//   quit                leave the app (it is paused, stopped and destroyed)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Firebase.Messaging;
using Plugin.Connectivity;
using Plugin.Media;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using AButton = Android.Widget.Button;
using AEditText = Android.Widget.EditText;
using AIntent = Android.Content.Intent;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using ScanResult = ZXing.Result;

namespace AndroidDevice
{
    public sealed class DeviceScreen
    {
        public const string LauncherActivityName = "FacilityManager.Droid.MainActivity";
        private const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        private readonly DeviceLooper looper = FormsHost.MainThread;
        private readonly ScreenReader reader = new ScreenReader();
        private readonly NetworkActivity network = NetworkActivity.Start();
        private readonly HashSet<StartedActivity> returnedFrom = new HashSet<StartedActivity>();
        private readonly List<string> messages = new List<string>();
        private readonly List<View> layersShown = new List<View>();
        private List<ScreenItem> shownItems = new List<ScreenItem>();
        private volatile PhotoPick photoPick;
        private VisualElement focused;
        private int toastsSeen;
        private bool started;
        private volatile bool exitRequested;

        /// <summary>
        /// How long a command may keep the app busy before the screen is read anyway.
        /// </summary>
        public TimeSpan SettleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public Activity Activity { get; private set; }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// What the last Start or Do has to tell besides the screen: input it could not use, and
        /// exceptions the app let through (on a phone they would end it).
        /// </summary>
        public string Message
        {
            get
            {
                lock (messages)
                    return string.Join(Environment.NewLine, messages);
            }
        }

        #region Start

        public void Start()
        {
            Start(LauncherActivityName);
        }

        /// <summary>
        /// Starts the activity class of that name, looked up in the loaded assemblies and the
        /// assemblies named like its namespace.
        /// </summary>
        public void Start(string activityTypeName)
        {
            Type type = FindType(activityTypeName);
            if (type == null)
                throw new InvalidOperationException("The launcher activity " + activityTypeName + " is not in the program.");
            Start(() => (Activity)Activator.CreateInstance(type));
        }

        /// <summary>
        /// Creates the activity on the main thread and runs it to the front: create, start, resume.
        /// </summary>
        public void Start(Func<Activity> createActivity)
        {
            if (started)
                throw new InvalidOperationException("The device has already started an app.");
            started = true;
            ClearMessages();
            // The phone's language, which Android gives the app as its culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            ConnectivityImplementation.IsNetworkOn = !File.Exists(NetworkFile) || File.ReadAllText(NetworkFile) != "off";
            CrossMedia.DevicePhotoPicker = max =>
            {
                var pick = new PhotoPick(max);
                photoPick = pick;
                return pick.Source.Task;
            };
            AndroidHost.ExitRequested += (sender, status) => exitRequested = true;
            FormsHost.LayerShown += (sender, layer) => layersShown.Add(layer);

            looper.Invoke(() =>
            {
                Activity = createActivity();
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
            });
            Settle();
        }

        private static Type FindType(string name)
        {
            Type type = Lookup(name);
            if (type != null)
                return type;
            string prefix = name;
            int dot;
            while ((dot = prefix.LastIndexOf('.')) > 0)
            {
                prefix = prefix.Substring(0, dot);
                try
                {
                    type = Assembly.Load(prefix).GetType(name);
                }
                catch (Exception)
                {
                    type = null;
                }
                if (type != null)
                    return type;
            }
            return null;
        }

        private static Type Lookup(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                    return type;
            }
            return null;
        }

        #endregion

        #region Reading

        /// <summary>
        /// The screen as text; its numbers are the ones the next Do uses.
        /// </summary>
        public string Render()
        {
            return looper.Invoke(() =>
            {
                if (IsClosed)
                {
                    shownItems = new List<ScreenItem>();
                    return "(the app has closed)" + Environment.NewLine;
                }
                IReadOnlyList<string> allToasts = AndroidHost.Toasts;
                List<string> toasts = allToasts.Skip(Math.Min(toastsSeen, allToasts.Count)).ToList();
                toastsSeen = allToasts.Count;
                // A view the page laid over its content and took off again since the last screen:
                // the framework's toast.
                toasts.AddRange(layersShown.Where(l => l.Parent == null).Select(ScreenReader.Summary));
                layersShown.Clear();
                string screen = reader.Read(TopPage, CurrentOverlay(), AndroidHost.Notifications, toasts);
                shownItems = reader.Items.ToList();
                return screen;
            });
        }

        /// <summary>
        /// Waits until the app has nothing left to do or waits for the user; false on timeout.
        /// </summary>
        public bool WaitForIdle()
        {
            return looper.WaitForIdle(SettleTimeout, UserWaits, () => network.IsBusy);
        }

        private Page TopPage => (Activity as FormsAppCompatActivity)?.TopPage;

        /// <summary>
        /// The app waits for an answer from the user: a dialog with buttons, another app it asked for
        /// a result, the photo gallery.
        /// </summary>
        private bool UserWaits()
        {
            if (photoPick != null)
                return true;
            if (AndroidHost.StartedActivities.Any(s => !HasReturnedFrom(s)))
                return true;
            foreach (Dialog dialog in AndroidHost.ShowingDialogs)
            {
                var alert = dialog as AlertDialog;
                if (dialog.IsCancelable || alert != null && (alert.GetButton((int)Android.Content.DialogButtonType.Positive) != null
                    || alert.GetButton((int)Android.Content.DialogButtonType.Negative) != null))
                    return true;
            }
            return false;
        }

        private DeviceOverlay CurrentOverlay()
        {
            StartedActivity external = AndroidHost.StartedActivities.LastOrDefault(s => !HasReturnedFrom(s));
            if (external != null)
                return new DeviceOverlay { Kind = DeviceOverlayKind.ExternalActivity, Started = external };
            PhotoPick pick = photoPick;
            if (pick != null)
                return new DeviceOverlay { Kind = DeviceOverlayKind.PhotoPicker, MaxPhotos = pick.Max };
            Dialog dialog = AndroidHost.ShowingDialogs.LastOrDefault(d => d.IsShowing);
            if (dialog != null)
                return new DeviceOverlay { Kind = DeviceOverlayKind.Dialog, Dialog = dialog };
            return null;
        }

        internal static AIntent InnerIntent(AIntent intent)
        {
            if (intent.Action == AIntent.ActionChooser && intent.GetParcelableExtra(AIntent.ExtraIntent) is AIntent target)
                return target;
            return intent;
        }

        internal static PhotoRequest PhotoRequestOf(StartedActivity started)
        {
            AIntent intent = InnerIntent(started.Intent);
            if (intent.Action == Android.Provider.MediaStore.ActionImageCapture)
                return PhotoRequest.Camera;
            if (intent.Action == AIntent.ActionGetContent || intent.Action == "android.intent.action.PICK")
                return PhotoRequest.Gallery;
            return PhotoRequest.None;
        }

        #endregion

        #region Input

        /// <summary>
        /// Takes one line of input on the screen last rendered, then waits for the app to settle.
        /// </summary>
        public Task Do(string command)
        {
            return Task.Run(() => DoCore(command ?? ""));
        }

        private void DoCore(string command)
        {
            ClearMessages();
            string line = command.Trim();
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();

            if (!started || IsClosed)
            {
                if (verb != "quit" && verb.Length > 0)
                    Tell("The app is not running.");
                return;
            }
            if (shownItems.Count == 0)
                Render();

            try
            {
                switch (verb)
                {
                    case "":
                        break;
                    case "tap":
                        WithItem(rest, (item, _) => Tap(item));
                        break;
                    case "type":
                        WithItem(rest, (item, typed) => Type(item, typed));
                        break;
                    case "pick":
                        WithItem(rest, (item, value) => Pick(item, value));
                        break;
                    case "back":
                        looper.Invoke(Back);
                        break;
                    case "answer":
                        looper.Invoke(() => Answer(rest));
                        break;
                    case "photo":
                        Photo(rest);
                        break;
                    case "scan":
                        Scan(rest);
                        break;
                    case "sign":
                        WithItem(rest, (item, _) => Sign(item));
                        break;
                    case "drag":
                        WithItem(rest, (item, points) => Drag(item, points));
                        break;
                    case "network":
                        Network(rest);
                        break;
                    case "push":
                        Push(rest);
                        break;
                    case "quit":
                        Quit();
                        break;
                    default:
                        Tell("Unknown command \"" + verb + "\". Commands: tap N, type N text, pick N value, back, answer reply, photo file, scan image, sign N, drag N x1,y1 x2,y2, network off|on, push title|body key=value, quit.");
                        return;
                }
            }
            catch (Exception e)
            {
                Tell("App error: " + Describe(e));
            }
            Settle();
        }

        private void Settle()
        {
            if (!WaitForIdle())
                Tell("(the app is still busy)");
            if (looper.Invoke(CheckClosed))
                WaitForIdle();
            foreach (Exception e in looper.TakeErrors())
                Tell("App error: " + Describe(e));
        }

        /// <summary>
        /// An activity that finished is paused, stopped and destroyed; true when that happened now.
        /// </summary>
        private bool CheckClosed()
        {
            if (exitRequested)
                IsClosed = true;
            if (Activity == null || IsClosed)
                return false;
            if (Activity.IsFinishing && !Activity.IsDestroyed)
            {
                Activity.PerformPause();
                Activity.PerformStop();
                Activity.PerformDestroy();
                IsClosed = true;
                return true;
            }
            return false;
        }

        private void WithItem(string arguments, Action<ScreenItem, string> action)
        {
            string[] parts = arguments.Split(new[] { ' ' }, 2);
            string rest = parts.Length > 1 ? parts[1] : "";
            if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                Tell("Give the number of an item on the screen.");
                return;
            }
            ScreenItem item = shownItems.FirstOrDefault(i => i.Number == number);
            if (item == null)
            {
                Tell("There is no item " + number + " on the screen.");
                return;
            }
            looper.Invoke(() => action(item, rest));
        }

        #region Tap

        private void Tap(ScreenItem item)
        {
            switch (item.Kind)
            {
                case ScreenItemKind.ToolbarItem:
                    if (!item.ToolbarItem.IsEnabled)
                        Tell("That is disabled.");
                    else
                        ((IMenuItemController)item.ToolbarItem).Activate();
                    break;
                case ScreenItemKind.Tab:
                    ((TabbedPage)item.Element).CurrentPage = item.Page;
                    break;
                case ScreenItemKind.FlyoutToggle:
                    var flyout = (FlyoutPage)item.Page;
                    flyout.IsPresented = !flyout.IsPresented;
                    break;
                case ScreenItemKind.PullToRefresh:
                    ((IListViewController)item.Element).SendRefreshing();
                    break;
                case ScreenItemKind.ListRow:
                    TapRow((ListView)item.Element, item.Cell, item.GroupIndex, item.Index);
                    break;
                case ScreenItemKind.CollectionRow:
                    TapCollectionItem(item.Element as ItemsView, item.Item);
                    break;
                case ScreenItemKind.Notification:
                    OpenNotification(item.Notification);
                    break;
                case ScreenItemKind.DialogButton:
                case ScreenItemKind.NativeView:
                    if (item.NativeView is AEditText)
                        Tell("Type into it: type " + item.Number + " <text>");
                    else
                        item.NativeView.PerformClick();
                    break;
                default:
                    TapElement(item.Element);
                    break;
            }
        }

        private void TapElement(Element element)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                Tell("That is disabled.");
                return;
            }
            switch (element)
            {
                case Button _:
                case ImageButton _:
                    var button = (IButtonController)element;
                    // A tap on a button raises Pressed, Released and Clicked directly on the Forms
                    // element, one after another on the same turn of the main thread. A finger on
                    // a phone goes through the native button's touch handling first, and the
                    // raising is spread over separate touch events.
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return;
                case InputView input:
                    Focus(input);
                    return;
                case Switch toggle:
                    ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    return;
                case CheckBox checkBox:
                    ((IElementController)checkBox).SetValueFromRenderer(CheckBox.IsCheckedProperty, !checkBox.IsChecked);
                    return;
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    Tell("Choose a value with: pick N <value>");
                    return;
            }
            Bubble(element);
        }

        /// <summary>
        /// A tap on something that does not take it goes to the nearest element up the tree with a tap
        /// gesture, or to the list row it is in.
        /// </summary>
        private void Bubble(Element element)
        {
            for (Element current = element; current != null && !(current is Page); current = current.Parent)
            {
                if (current is Label label && ScreenReader.HasSpanTap(label) && !ScreenReader.HasTap(label))
                {
                    Span span = label.FormattedText.Spans.First(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                    foreach (TapGestureRecognizer tap in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(label);
                    return;
                }
                if (current is View view && ScreenReader.HasTap(view))
                {
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList())
                        tap.SendTapped(view);
                    return;
                }
                if (current.Parent is ViewCell cell && cell.Parent is ListView list)
                {
                    ScreenItem row = shownItems.FirstOrDefault(i => i.Kind == ScreenItemKind.ListRow && i.Cell == cell);
                    if (row != null)
                        TapRow(list, cell, row.GroupIndex, row.Index);
                    return;
                }
                if (current.Parent is ItemsView itemsView && !(current is Page))
                {
                    TapCollectionItem(itemsView, current.BindingContext);
                    return;
                }
            }
            Tell("Nothing there takes a tap.");
        }

        private void TapRow(ListView list, Cell cell, int groupIndex, int index)
        {
            if (!list.IsEnabled || !cell.IsEnabled)
            {
                Tell("That is disabled.");
                return;
            }
            if (groupIndex >= 0)
                list.NotifyRowTapped(groupIndex, index, cell);
            else
                list.NotifyRowTapped(index, cell);
        }

        private void TapCollectionItem(ItemsView itemsView, object item)
        {
            if (!(itemsView is SelectableItemsView selectable) || selectable.SelectionMode == SelectionMode.None)
            {
                Tell("Nothing there takes a tap.");
                return;
            }
            if (selectable.SelectionMode == SelectionMode.Single)
            {
                selectable.SelectedItem = item;
                return;
            }
            var selection = new List<object>(selectable.SelectedItems ?? new List<object>());
            if (!selection.Remove(item))
                selection.Add(item);
            selectable.UpdateSelectedItems(selection);
        }

        private void Focus(VisualElement element)
        {
            if (focused == element)
                return;
            Unfocus();
            focused = element;
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        private void Unfocus()
        {
            VisualElement element = focused;
            focused = null;
            if (element != null && element.IsFocused)
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        #endregion

        #region Type and pick

        /// <summary>
        /// The user focuses the field, replaces its text and presses the keyboard's Done.
        /// </summary>
        private void Type(ScreenItem item, string text)
        {
            if (item.NativeView is AEditText edit)
            {
                edit.Text = text;
                return;
            }
            if (!(item.Element is InputView input))
            {
                Tell("That takes no typing.");
                return;
            }
            if (!input.IsEnabled || input.IsReadOnly)
            {
                Tell("That can't be typed into.");
                return;
            }
            Focus(input);
            // On a phone the native field's length filter stops further input once MaxLength is
            // reached. Here the finished text is cut instead: "abcdef" typed into an entry with
            // MaxLength 4 becomes "abcd".
            if (input.MaxLength >= 0 && text.Length > input.MaxLength)
                text = text.Substring(0, input.MaxLength);
            ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, text);
            switch (input)
            {
                case Entry entry:
                    Unfocus();
                    ((IEntryController)entry).SendCompleted();
                    break;
                case Editor editor:
                    Unfocus();
                    ((IEditorController)editor).SendCompleted();
                    break;
                case SearchBar searchBar:
                    ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    Unfocus();
                    break;
                default:
                    Unfocus();
                    break;
            }
        }

        private void Pick(ScreenItem item, string value)
        {
            if (item.Element is VisualElement visual && !visual.IsEnabled)
            {
                Tell("That is disabled.");
                return;
            }
            switch (item.Element)
            {
                case Picker picker:
                    int index = PickerIndex(picker, value);
                    if (index < 0)
                    {
                        Tell("The picker has no \"" + value + "\".");
                        return;
                    }
                    Focus(picker);
                    ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                    Unfocus();
                    return;
                case DatePicker datePicker:
                    if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                        && !DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                    {
                        Tell("Give a date, e.g. 2024-05-31.");
                        return;
                    }
                    if (OpenPickerDialog(datePicker) is DatePickerDialog dateDialog)
                    {
                        dateDialog.DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
                        dateDialog.GetButton((int)Android.Content.DialogButtonType.Positive).PerformClick();
                    }
                    else
                        ((IElementController)datePicker).SetValueFromRenderer(DatePicker.DateProperty, date.Date);
                    Unfocus();
                    return;
                case TimePicker timePicker:
                    TimeSpan time;
                    if (!TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out time))
                    {
                        if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime moment))
                        {
                            Tell("Give a time, e.g. 14:30.");
                            return;
                        }
                        time = moment.TimeOfDay;
                    }
                    if (OpenPickerDialog(timePicker) is TimePickerDialog timeDialog)
                    {
                        timeDialog.UpdateTime(time.Hours, time.Minutes);
                        timeDialog.GetButton((int)Android.Content.DialogButtonType.Positive).PerformClick();
                    }
                    else
                        ((IElementController)timePicker).SetValueFromRenderer(TimePicker.TimeProperty, time);
                    Unfocus();
                    return;
                case Switch _:
                case CheckBox _:
                    bool? on = OnOff(value);
                    if (on == null)
                        Tell("Give on or off.");
                    else
                        ((IElementController)item.Element).SetValueFromRenderer(item.Element is Switch ? Switch.IsToggledProperty : CheckBox.IsCheckedProperty, on.Value);
                    return;
                case Slider slider:
                case Stepper stepper:
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    {
                        Tell("Give a number.");
                        return;
                    }
                    if (item.Element is Slider s)
                        ((IElementController)s).SetValueFromRenderer(Slider.ValueProperty, number);
                    else
                        ((IElementController)item.Element).SetValueFromRenderer(Stepper.ValueProperty, number);
                    return;
            }
            Tell("That is nothing to pick in.");
        }

        /// <summary>
        /// A finger on a date or time picker: the picker is focused and its native field tapped. Gives the
        /// date or time dialog that its renderer opens, or null where the renderer opens none.
        /// </summary>
        private AlertDialog OpenPickerDialog(VisualElement picker)
        {
            Focus(picker);
            if (PickerDialog() == null && Platform.GetRenderer(picker)?.View is Android.Views.ViewGroup field && field.ChildCount > 0)
                field.GetChildAt(0).PerformClick();
            return PickerDialog();
        }

        private static AlertDialog PickerDialog()
        {
            return AndroidHost.ShowingDialogs.LastOrDefault(d => d.IsShowing && (d is DatePickerDialog || d is TimePickerDialog)) as AlertDialog;
        }

        private static int PickerIndex(Picker picker, string value)
        {
            IList<string> options = picker.Items;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) && index >= 0 && index < options.Count)
                return index;
            for (int i = 0; i < options.Count; i++)
            {
                if (string.Equals(options[i]?.Trim(), value, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            for (int i = 0; i < options.Count; i++)
            {
                if (options[i] != null && options[i].IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0)
                    return i;
            }
            return -1;
        }

        private static bool? OnOff(string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "on":
                case "yes":
                case "true":
                case "1":
                    return true;
                case "off":
                case "no":
                case "false":
                case "0":
                    return false;
            }
            return null;
        }

        #endregion

        #region Back and answer

        private void Back()
        {
            DeviceOverlay overlay = CurrentOverlay();
            if (overlay != null)
            {
                switch (overlay.Kind)
                {
                    case DeviceOverlayKind.ExternalActivity:
                        ReturnFrom(overlay.Started, Result.Canceled, null);
                        return;
                    case DeviceOverlayKind.PhotoPicker:
                        PhotoPick pick = photoPick;
                        photoPick = null;
                        pick.Source.TrySetResult(null);
                        return;
                    case DeviceOverlayKind.Dialog:
                        if (overlay.Dialog.IsCancelable)
                            overlay.Dialog.Cancel();
                        else
                            Tell("The dialog can't be closed.");
                        return;
                }
            }
            if (focused != null)
            {
                Unfocus();
                return;
            }
            Activity.PerformBackPressed();
        }

        private bool HasReturnedFrom(StartedActivity started)
        {
            lock (returnedFrom)
                return returnedFrom.Contains(started);
        }

        private void ReturnFrom(StartedActivity started, Result result, AIntent data)
        {
            lock (returnedFrom)
                returnedFrom.Add(started);
            if (started.RequestCode >= 0 && started.Source is Activity source)
                source.PerformActivityResult(started.RequestCode, result, data);
        }

        private void Answer(string reply)
        {
            DeviceOverlay overlay = CurrentOverlay();
            if (overlay == null || overlay.Kind != DeviceOverlayKind.Dialog)
            {
                Tell("There is no dialog to answer.");
                return;
            }
            Dialog dialog = overlay.Dialog;
            var alert = dialog as AlertDialog;
            AButton positive = alert?.GetButton((int)Android.Content.DialogButtonType.Positive);
            AButton negative = alert?.GetButton((int)Android.Content.DialogButtonType.Negative);
            AButton neutral = alert?.GetButton((int)Android.Content.DialogButtonType.Neutral);
            var buttons = new List<AButton>();
            foreach (AButton b in new[] { positive, negative, neutral })
            {
                if (b != null)
                    buttons.Add(b);
            }
            var contentButtons = new List<AButton>();
            AEditText edit = null;
            if (dialog.ContentView != null)
                CollectNative(dialog.ContentView, contentButtons, ref edit);
            buttons.AddRange(contentButtons);

            AButton match = buttons.FirstOrDefault(b => string.Equals(b.Text?.Trim(), reply, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                match.PerformClick();
                return;
            }
            if (edit != null)
            {
                if (positive == null)
                {
                    Tell("The dialog has no button to send the text with.");
                    return;
                }
                edit.Text = reply;
                positive.PerformClick();
                return;
            }
            string word = reply.ToLowerInvariant();
            if (word == "yes" || word == "ok" || word == "y")
            {
                AButton press = positive ?? (buttons.Count == 1 ? buttons[0] : null);
                if (press != null)
                {
                    press.PerformClick();
                    return;
                }
            }
            if (word == "no" || word == "n" || word == "cancel")
            {
                AButton press = negative ?? (buttons.Count == 1 ? buttons[0] : null);
                if (press != null)
                {
                    press.PerformClick();
                    return;
                }
                if (dialog.IsCancelable)
                {
                    dialog.Cancel();
                    return;
                }
            }
            Tell("The dialog has no answer \"" + reply + "\"; its buttons: " + string.Join(", ", buttons.Select(b => b.Text)) + ".");
        }

        private static void CollectNative(AView view, List<AButton> buttons, ref AEditText edit)
        {
            switch (view)
            {
                case AEditText editText:
                    if (edit == null)
                        edit = editText;
                    return;
                case AButton button:
                    buttons.Add(button);
                    return;
                case IVisualElementRenderer _:
                    return;
                case AViewGroup group:
                    for (int i = 0; i < group.ChildCount; i++)
                        CollectNative(group.GetChildAt(i), buttons, ref edit);
                    return;
            }
        }

        #endregion

        #region Network and push

        /// <summary>
        /// The phone's network state, kept beside the app's folders.
        /// </summary>
        private static string NetworkFile => Path.Combine(AndroidHost.AppDirectory, "network");

        private void Network(string state)
        {
            bool? on = OnOff(state);
            if (on == null)
            {
                Tell("Give on or off: network off|on");
                return;
            }
            ConnectivityImplementation.IsNetworkOn = on.Value;
            File.WriteAllText(NetworkFile, on.Value ? "on" : "off");
        }

        /// <summary>
        /// Delivers a push message as Firebase does: the app's messaging service (its service whose
        /// intent filter has MESSAGING_EVENT) is created and gets the message on the main thread.
        /// Words of the body with an = are the message's data.
        /// </summary>
        private void Push(string arguments)
        {
            int bar = arguments.IndexOf('|');
            if (bar < 0)
            {
                Tell("Give the message: push <title>|<body> [key=value ...]");
                return;
            }
            var body = new List<string>();
            var data = new Dictionary<string, string>();
            foreach (string word in arguments.Substring(bar + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = word.IndexOf('=');
                if (equals > 0)
                    data[word.Substring(0, equals)] = word.Substring(equals + 1);
                else
                    body.Add(word);
            }
            var notification = new RemoteMessage.Notification { Title = arguments.Substring(0, bar).Trim(), Body = string.Join(" ", body) };
            Type serviceType = Activity.GetType().Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ServiceAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent)));
            if (serviceType == null)
            {
                Tell("The app has no messaging service.");
                return;
            }
            // On a phone, Firebase passes a message with a notification to the system tray,
            // without calling OnMessageReceived, while the app is in the background. Here every
            // push reaches OnMessageReceived through a newly created service, whatever state the
            // activity is in.
            looper.Invoke(() => ((FirebaseMessagingService)AndroidHost.CreateService(serviceType)).OnMessageReceived(new RemoteMessage(data, notification)));
        }

        /// <summary>
        /// The system sends the notification's pending intent and, when it cancels itself, takes
        /// it away. The launcher activity runs single top: it comes back through OnNewIntent.
        /// </summary>
        private void OpenNotification(PostedNotification posted)
        {
            if (posted.Notification.AutoCancel)
                AndroidHost.CancelNotification(posted.Id);
            AIntent intent = posted.Notification.ContentIntent?.Intent;
            if (intent == null)
                return;
            Activity.PerformPause();
            Activity.PerformNewIntent(intent);
            Activity.PerformResume();
        }

        #endregion

        #region Photo and scan

        /// <summary>
        /// Answers the photo picker, or the camera or gallery the app started: the camera's picture
        /// is written where the app asked for it, a gallery pick comes back as the file's URI.
        /// </summary>
        private void Photo(string arguments)
        {
            List<string> files = SplitFiles(arguments);
            if (files.Count == 0)
            {
                Tell("Give the photo file: photo <file>");
                return;
            }
            foreach (string file in files)
            {
                if (!File.Exists(file))
                {
                    Tell("There is no file " + file + ".");
                    return;
                }
            }

            PhotoPick pick = photoPick;
            if (pick != null)
            {
                photoPick = null;
                IEnumerable<string> picked = pick.Max > 0 ? files.Take(pick.Max).ToList() : files;
                looper.Invoke(() => pick.Source.TrySetResult(picked));
                return;
            }

            looper.Invoke(() =>
            {
                StartedActivity request = AndroidHost.StartedActivities.LastOrDefault(s => !HasReturnedFrom(s) && PhotoRequestOf(s) != PhotoRequest.None);
                if (request == null)
                {
                    Tell("Nothing asks for a photo.");
                    return;
                }
                AIntent intent = InnerIntent(request.Intent);
                AIntent data = null;
                string outputPath = null;
                if (PhotoRequestOf(request) == PhotoRequest.Camera)
                    outputPath = AndroidHost.GetPathForUri(intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri);
                if (outputPath != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
                    File.Copy(files[0], outputPath, true);
                }
                else
                {
                    data = new AIntent();
                    data.SetData(Android.Net.Uri.FromFile(new Java.IO.File(files[0])));
                }
                ReturnFrom(request, Result.Ok, data);
            });
        }

        /// <summary>
        /// Shows the image to the scanner on screen, as the camera would see it.
        /// </summary>
        private void Scan(string arguments)
        {
            List<string> files = SplitFiles(arguments);
            if (files.Count != 1 || !File.Exists(files[0]))
            {
                Tell("Give the image file: scan <image>");
                return;
            }
            looper.Invoke(() =>
            {
                Page top = TopPage;
                ZXingScannerView scanner = top == null ? null : FindScanner(ScreenReader.ShownPages(top).Last());
                if (scanner == null)
                {
                    Tell("There is no scanner on the screen.");
                    return;
                }
                ScanResult result = scanner.ScanImageFile(files[0]);
                if (result == null)
                    Tell("The scanner found no code in the image.");
            });
        }

        /// <summary>
        /// The pen goes down on the pad, draws a zigzag across it and lifts off.
        /// </summary>
        private void Sign(ScreenItem item)
        {
            Element element = item.Element;
            while (element != null && !(element is SignaturePadView))
                element = element.Parent;
            if (!(element is SignaturePadView pad))
            {
                Tell("That is not on a signature pad.");
                return;
            }
            // The stroke goes to the pad as a fixed list of points, not through touch events on
            // its native view. It always spans x 10 to 130 and y 10 to 40, whatever the pad's
            // size.
            pad.AddStroke(new[] { new Point(10, 40), new Point(40, 10), new Point(70, 40), new Point(100, 10), new Point(130, 40) });
        }

        /// <summary>
        /// The finger goes down at the first point, moves there from the second in four steps and
        /// lifts off; the native view of the item gets each event in pixels relative to it.
        /// </summary>
        private void Drag(ScreenItem item, string arguments)
        {
            string[] parts = arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !TryParsePoint(parts[0], out Point from) || !TryParsePoint(parts[1], out Point to))
            {
                Tell("Give two points: drag N x1,y1 x2,y2");
                return;
            }
            AView view = item.Element is VisualElement visual ? Platform.GetRenderer(visual)?.View : item.NativeView;
            if (view == null)
            {
                Tell("That has no view to touch.");
                return;
            }
            float density = view.Resources.DisplayMetrics.Density;
            long downTime = Environment.TickCount64;
            const int steps = 4;
            for (int step = 0; step <= steps + 1; step++)
            {
                var action = step == 0 ? Android.Views.MotionEventActions.Down : step > steps ? Android.Views.MotionEventActions.Up : Android.Views.MotionEventActions.Move;
                double t = Math.Min(step, steps) / (double)steps;
                float x = (float)((from.X + (to.X - from.X) * t) * density);
                float y = (float)((from.Y + (to.Y - from.Y) * t) * density);
                // Each event goes straight to the item's own view through DispatchTouchEvent, not
                // down from the window. Its parent views therefore never see or intercept it as
                // they would on a phone. The events are 16 ms apart. For density 2 and a drag from
                // 0,0 to 40,20, step 0 is Down at 0,0 px. Steps 1 to 4 are Moves to 20,10 / 40,20
                // / 60,30 / 80,40 px. Step 5 is Up, with t held at 1, at 80,40 px again.
                view.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(downTime, downTime + step * 16, action, x, y, 0));
            }
        }

        private static bool TryParsePoint(string text, out Point point)
        {
            string[] xy = text.Split(',');
            point = default(Point);
            if (xy.Length != 2 || !double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                || !double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
                return false;
            point = new Point(x, y);
            return true;
        }

        private static ZXingScannerView FindScanner(Element element)
        {
            if (element is ZXingScannerView scanner && scanner.IsVisible)
                return scanner;
            if (element is VisualElement visual && !visual.IsVisible)
                return null;
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                ZXingScannerView found = FindScanner(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static List<string> SplitFiles(string arguments)
        {
            var files = new List<string>();
            foreach (string part in arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                files.Add(Path.GetFullPath(part.Trim('"')));
            return files;
        }

        #endregion

        /// <summary>
        /// The user leaves the app: it goes to the background and is destroyed.
        /// </summary>
        private void Quit()
        {
            looper.Invoke(() =>
            {
                if (Activity != null && !Activity.IsDestroyed)
                {
                    Activity.PerformPause();
                    Activity.PerformStop();
                    Activity.PerformDestroy();
                }
                IsClosed = true;
            });
        }

        #endregion

        private void Tell(string message)
        {
            lock (messages)
                messages.Add(message);
        }

        private void ClearMessages()
        {
            lock (messages)
                messages.Clear();
        }

        private static string Describe(Exception e)
        {
            if (e is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                e = aggregate.InnerExceptions[0];
            string[] lines = e.ToString().Split('\n');
            return string.Join("\n", lines.Take(12)).TrimEnd();
        }

        private sealed class PhotoPick
        {
            public PhotoPick(int max)
            {
                Max = max;
                Source = new TaskCompletionSource<IEnumerable<string>>();
            }

            public int Max { get; }

            public TaskCompletionSource<IEnumerable<string>> Source { get; }
        }
    }
}
