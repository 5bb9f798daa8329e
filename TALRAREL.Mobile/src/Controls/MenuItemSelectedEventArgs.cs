/*
 * Carries the talrarelBaseContentPage that a menu item selection refers to.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    public class MenuItemSelectedEventArgs : EventArgs
    {
        public TALRAREL.Mobile.Views.talrarelBaseContentPage Page
        {
            get;
            set;
        }
    }
}
