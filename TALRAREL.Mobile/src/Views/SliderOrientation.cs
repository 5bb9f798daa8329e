/*
 * Names four slider directions; TopToBottom is zero and so the default.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALRAREL.Mobile.Views
{
    [Flags]
    public enum SliderOrientation
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }
}
