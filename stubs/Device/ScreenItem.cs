// Part of the device stand-in (the Android host's part): one numbered thing on the screen that input can
// name, and what it is.
using Android.App;
using Android.Host;
using Xamarin.Forms;
using AView = Android.Views.View;

namespace AndroidDevice
{
    internal enum ScreenItemKind
    {
        Element,
        ToolbarItem,
        Tab,
        FlyoutToggle,
        PullToRefresh,
        ListRow,
        CollectionRow,
        DialogButton,
        NativeView,
        Notification
    }

    internal sealed class ScreenItem
    {
        public int Number { get; set; }

        public ScreenItemKind Kind { get; set; }

        /// <summary>
        /// The Forms element (Element kind), the list (rows, pull to refresh), the tabbed or flyout
        /// page.
        /// </summary>
        public Element Element { get; set; }

        public ToolbarItem ToolbarItem { get; set; }

        public Page Page { get; set; }

        public Cell Cell { get; set; }

        public int GroupIndex { get; set; } = -1;

        public int Index { get; set; }

        /// <summary>
        /// The item of a collection view row.
        /// </summary>
        public object Item { get; set; }

        public Dialog Dialog { get; set; }

        /// <summary>
        /// A native view of a dialog (a button, an edit box).
        /// </summary>
        public AView NativeView { get; set; }

        public PostedNotification Notification { get; set; }
    }
}
