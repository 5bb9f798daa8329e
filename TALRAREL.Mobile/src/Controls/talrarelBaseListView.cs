/*
 * Extends the Xamarin.Forms ListView with two-way bindable scroll state, the last scroll direction
 * and whether the list sits at its start, plus an event for direction changes. RaiseEvents
 * compares the bindable direction with a private copy and fires ScrollDirectionChanged only when a
 * handler is attached and the two differ. DisableScroll is a plain property with no bindable
 * backing.
 */
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelBaseListView : ListView
    {
        public talrarelBaseListView(ListViewCachingStrategy listViewCachingStrategy) : base(listViewCachingStrategy)
        {
        }

        public talrarelBaseListView()
        {
        }

        public bool DisableScroll { get; set; }
        /// <summary>
        /// Starts as an empty string while the bindable default is null, so an unset direction
        /// still counts as a change and raises the event with ScrollDirection null.
        /// </summary>
        private string _lastScrollDirection = "";

        internal string LastScrollDirection
        {
            get { return (string)GetValue(LastScrollDirectionProperty); }
            set { SetValue(LastScrollDirectionProperty, value); }
        }

        public bool AtStartOfList
        {
            get { return (bool)GetValue(AtStartOfListProperty); }
            set { SetValue(AtStartOfListProperty, value); }
        }

        public static readonly BindableProperty LastScrollDirectionProperty =
            BindableProperty.Create("LastScrollDirection", typeof(string), typeof(talrarelBaseListView), null, BindingMode.TwoWay);

        public static readonly BindableProperty AtStartOfListProperty =
            BindableProperty.Create("AtStartOfList", typeof(bool), typeof(talrarelBaseListView), false, BindingMode.TwoWay);

        public class talrarelListViewScrollArgs : System.EventArgs
        {
            public string ScrollDirection { get; set; }

            public talrarelListViewScrollArgs() { }
        }


        public event System.EventHandler<talrarelListViewScrollArgs> ScrollDirectionChanged;

        internal void RaiseEvents()
        {
            if (ScrollDirectionChanged != null)
            {
                // The copy is updated only while a handler exists, so the first call after
                // subscribing reports the current direction.
                if (_lastScrollDirection != LastScrollDirection)
                {
                    _lastScrollDirection = LastScrollDirection;
                    ScrollDirectionChanged.Invoke(this, new talrarelListViewScrollArgs() { ScrollDirection = LastScrollDirection });
                }
            }
        }
    }
}
