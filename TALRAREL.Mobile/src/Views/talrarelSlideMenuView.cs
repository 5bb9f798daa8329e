using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// View that slides over a page from one edge. The drag gestures read its orientation, size
    /// and margin, and tell it through GetIsShown whether it is shown.
    /// </summary>
    public class talrarelSlideMenuView : ContentView
    {
        /// <summary>
        /// The edge the view slides in from and the direction it moves.
        /// </summary>
        public SliderOrientation SliderOrientations { get; set; }

        /// <summary>
        /// When true the view covers the whole screen and its size requests are not used.
        /// </summary>
        public bool IsFullScreen { get; set; }

        public double LeftMargin { get; set; }

        /// <summary>
        /// Set by the drag gesture that moves this view.
        /// </summary>
        internal Func<bool> GetIsShown { get; set; }
    }
}
