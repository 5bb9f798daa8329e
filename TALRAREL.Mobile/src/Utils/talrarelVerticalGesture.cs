using System;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Drag handling for a slide menu that comes in from the top or the bottom of the screen.
    /// Positions are in pixels (layout units times density); RequestLayout gets left, top, right,
    /// bottom and the density.
    /// </summary>
    internal class talrarelVerticalGesture : talrarelGestureBase, IDragGesture
	{
		double _height;

		internal talrarelVerticalGesture(talrarelSlideMenuView view, double density) : base(view, density)
		{
			UpdateLayoutSize(view);
		}

		public void UpdateLayoutSize(talrarelSlideMenuView view)
		{
			bool isTopToBottom = view.SliderOrientations == SliderOrientation.TopToBottom;
			double pageHeight = ScreenSizeHelper.ScreenHeight * _density;
			double width = (view.IsFullScreen ? ScreenSizeHelper.ScreenWidth : view.WidthRequest) * _density;
			_height = (view.IsFullScreen ? ScreenSizeHelper.ScreenHeight : view.HeightRequest) * _density;

			_showPosition.left = view.LeftMargin * _density;
			_showPosition.right = _showPosition.left + width;
			_hidePosition.left = _showPosition.left;
			_hidePosition.right = _showPosition.right;

			if (isTopToBottom)
			{
				_showPosition.top = 0;
				_hidePosition.top = -_height;
			}
			else
			{
				_showPosition.top = pageHeight - _height;
				_hidePosition.top = pageHeight;
			}
			_showPosition.bottom = _showPosition.top + _height;
			_hidePosition.bottom = _hidePosition.top + _height;

			// The menu keeps the state it had: hidden until it is shown.
			SetPosition(_willShown ? _hidePosition : _showPosition);
		}

		protected override void MoveBy(double dx, double dy)
		{
			_top = Between(_top + dy, _showPosition.top, _hidePosition.top);
			_bottom = _top + _height;
		}

		protected override double ShownRatio()
		{
			if (_height <= 0)
			{
				return 0;
			}
			return Math.Abs(_top - _hidePosition.top) / _height;
		}
	}
}
