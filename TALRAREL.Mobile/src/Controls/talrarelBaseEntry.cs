/*
 * Extends the Xamarin.Forms Entry with two settable properties, a borderless flag and an
 * accessibility identifier, and adds no behavior.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    class talrarelBaseEntry : Entry
    {
        public Boolean IsBorderLess { get; set; }
        public String AccessibilityID { get; set; }

        public talrarelBaseEntry()
        {

        }
    }
}
