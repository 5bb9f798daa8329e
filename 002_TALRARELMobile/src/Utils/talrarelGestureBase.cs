using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Holds shared drag state for the slide menu and tells the view whether it is shown.
    /// </summary>
    internal class talrarelGestureBase
	{
		protected double _oldX;
		protected double _oldY;
		protected double _left;
		protected double _right;
		protected double _top;
		protected double _bottom;
		protected double _density = 1;
		protected bool _willShown = true;

		internal talrarelGestureBase(talrarelSlideMenuView view, double density)
		{
			_density = density;
			// The view asks this gesture whether it is shown.
			view.GetIsShown = IsViewShown;
		}

		public Action<double, double, double, double, double> RequestLayout { get; set; }
		public Action<bool, double> NeedShowBackgroundView { get; set; }

		/// <summary>
		/// Shown means the next move will hide it, so this is the inverse of _willShown.
		/// </summary>
		bool IsViewShown() => !_willShown;


	}
}
