using System;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Drag handling for a slide menu that comes in from the left or the right of the screen.
    /// Positions are in pixels (layout units times density); RequestLayout gets left, top, right,
    /// bottom and the density.
    /// </summary>
    internal class talrarelHorizontalGestures : talrarelGestureBase, IDragGesture
	{
		double _width;

		internal talrarelHorizontalGestures(talrarelSlideMenuView view, double density) : base(view, density)
		{
			UpdateLayoutSize(view);
		}

		public void UpdateLayoutSize(talrarelSlideMenuView view)
		{
			bool isLeftToRight = view.SliderOrientations == SliderOrientation.LeftToRight;
			double pageWidth = ScreenSizeHelper.ScreenWidth * _density;
			_width = (view.IsFullScreen ? ScreenSizeHelper.ScreenWidth : view.WidthRequest) * _density;
			double height = (view.IsFullScreen ? ScreenSizeHelper.ScreenHeight : view.HeightRequest) * _density;

			_showPosition.top = 0;
			_showPosition.bottom = height;
			_hidePosition.top = 0;
			_hidePosition.bottom = height;

			if (isLeftToRight)
			{
				_showPosition.left = 0;
				_hidePosition.left = -_width;
			}
			else
			{
				_showPosition.left = pageWidth - _width;
				_hidePosition.left = pageWidth;
			}
			_showPosition.right = _showPosition.left + _width;
			_hidePosition.right = _hidePosition.left + _width;

			// The menu keeps the state it had: hidden until it is shown.
			SetPosition(_willShown ? _hidePosition : _showPosition);
		}

		protected override void MoveBy(double dx, double dy)
		{
			_left = Between(_left + dx, _showPosition.left, _hidePosition.left);
			_right = _left + _width;
		}

		protected override double ShownRatio()
		{
			if (_width <= 0)
			{
				return 0;
			}
			return Math.Abs(_left - _hidePosition.left) / _width;
		}
	}
}
