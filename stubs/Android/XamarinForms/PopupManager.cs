// Stand-in for the Xamarin.Forms Android platform: page alerts, action sheets, prompts and the busy
// indicator. The activity listens for the pages' MessagingCenter signals and shows Android alert dialogs
// whose buttons answer the page, as the platform does; the device presses their buttons (see AndroidHost's
// dialogs).
using System;
using System.Linq;
using Android.App;
using Android.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal static class PopupManager
    {
        public static void Subscribe(Activity activity)
        {
            MessagingCenter.Subscribe<Page, bool>(activity, Page.BusySetSignalName, (sender, enabled) => OnPageBusy(enabled));
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (sender, arguments) => OnAlertRequested(activity, arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName, (sender, arguments) => OnActionSheetRequested(activity, arguments));
            MessagingCenter.Subscribe<Page, PromptArguments>(activity, Page.PromptSignalName, (sender, arguments) => OnPromptRequested(activity, arguments));
        }

        public static void Unsubscribe(Activity activity)
        {
            MessagingCenter.Unsubscribe<Page, bool>(activity, Page.BusySetSignalName);
            MessagingCenter.Unsubscribe<Page, AlertArguments>(activity, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(activity, Page.PromptSignalName);
        }

        public static void ResetBusyCount()
        {
            FormsHost.ResetBusy();
        }

        private static void OnPageBusy(bool enabled)
        {
            FormsHost.SetBusy(enabled);
        }

        /// <summary>
        /// Accept is the positive button (true), cancel the negative one (false); back gives false.
        /// </summary>
        private static void OnAlertRequested(Activity activity, AlertArguments arguments)
        {
            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(arguments.Title);
            builder.SetMessage(arguments.Message);
            if (arguments.Accept != null)
                builder.SetPositiveButton(arguments.Accept, (o, e) => arguments.SetResult(true));
            builder.SetNegativeButton(arguments.Cancel, (o, e) => arguments.SetResult(false));
            AlertDialog dialog = builder.Create();
            dialog.CancelEvent += (o, e) => arguments.SetResult(false);
            dialog.Show();
        }

        /// <summary>
        /// The items are a list in the dialog; cancel is the positive button and destruction the
        /// negative one, as on the platform. Back gives null.
        /// </summary>
        private static void OnActionSheetRequested(Activity activity, ActionSheetArguments arguments)
        {
            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(arguments.Title);
            string[] items = arguments.Buttons?.ToArray() ?? new string[0];
            var list = new LinearLayout(activity) { Orientation = Orientation.Vertical };
            builder.SetView(list);
            if (arguments.Cancel != null)
                builder.SetPositiveButton(arguments.Cancel, (o, e) => arguments.SetResult(arguments.Cancel));
            if (arguments.Destruction != null)
                builder.SetNegativeButton(arguments.Destruction, (o, e) => arguments.SetResult(arguments.Destruction));
            AlertDialog dialog = builder.Create();
            foreach (string item in items)
            {
                var button = new global::Android.Widget.Button(activity) { Text = item };
                button.Click += (o, e) =>
                {
                    arguments.SetResult(item);
                    dialog.Dismiss();
                };
                list.AddView(button);
            }
            dialog.CancelEvent += (o, e) => arguments.SetResult(null);
            dialog.Show();
        }

        /// <summary>
        /// An edit box with the placeholder and initial value; accept gives its text, cancel and back
        /// give null.
        /// </summary>
        private static void OnPromptRequested(Activity activity, PromptArguments arguments)
        {
            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(arguments.Title);
            builder.SetMessage(arguments.Message);
            var frame = new FrameLayout(activity);
            var editText = new EditText(activity) { Hint = arguments.Placeholder, Text = arguments.InitialValue };
            if (arguments.Keyboard == Keyboard.Numeric)
                editText.InputType = global::Android.Text.InputTypes.ClassNumber;
            frame.AddView(editText);
            builder.SetView(frame);
            builder.SetPositiveButton(arguments.Accept, (o, e) =>
            {
                string text = editText.Text;
                if (arguments.MaxLength > -1 && text != null && text.Length > arguments.MaxLength)
                    text = text.Substring(0, arguments.MaxLength);
                arguments.SetResult(text);
            });
            builder.SetNegativeButton(arguments.Cancel, (o, e) => arguments.SetResult(null));
            AlertDialog dialog = builder.Create();
            dialog.CancelEvent += (o, e) => arguments.SetResult(null);
            dialog.Window.SetSoftInputMode(global::Android.Views.SoftInput.StateVisible);
            dialog.Show();
            editText.RequestFocus();
        }
    }
}
