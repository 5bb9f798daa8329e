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
		Rect _showPosition;
		Rect _hidePosition;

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

		public void DragBegin(double x, double y)
		{
			_oldX = x;
			_oldY = y;
		}

		/// <summary>
		/// Moves the menu with the finger, never past its shown or hidden position.
		/// </summary>
		public void DragMoving(double x, double y)
		{
			double left = _left + (x - _oldX);
			_oldX = x;
			_oldY = y;

			double min = Math.Min(_showPosition.left, _hidePosition.left);
			double max = Math.Max(_showPosition.left, _hidePosition.left);
			left = Math.Max(min, Math.Min(max, left));

			_left = left;
			_right = left + _width;
			RequestLayout?.Invoke(_left, _top, _right, _bottom, _density);
			NeedShowBackgroundView?.Invoke(true, ShownRatio());
		}

		/// <summary>
		/// A menu left more than half way out is shown; otherwise it is hidden.
		/// </summary>
		public void DragFinished()
		{
			if (ShownRatio() > 0.5)
			{
				LayoutShowStatus();
			}
			else
			{
				LayoutHideStatus();
			}
		}

		public void LayoutShowStatus()
		{
			SetPosition(_showPosition);
			_willShown = false;
			RequestLayout?.Invoke(_left, _top, _right, _bottom, _density);
			NeedShowBackgroundView?.Invoke(true, 1);
		}

		public void LayoutHideStatus()
		{
			SetPosition(_hidePosition);
			_willShown = true;
			RequestLayout?.Invoke(_left, _top, _right, _bottom, _density);
			NeedShowBackgroundView?.Invoke(false, 0);
		}

		public Rect GetShowPosition()
		{
			return _showPosition;
		}

		public Rect GetHidePosition()
		{
			return _hidePosition;
		}

		void SetPosition(Rect position)
		{
			_left = position.left;
			_top = position.top;
			_right = position.right;
			_bottom = position.bottom;
		}

		/// <summary>
		/// How far the menu is out, from 0 when hidden to 1 when fully shown.
		/// </summary>
		double ShownRatio()
		{
			if (_width <= 0)
			{
				return 0;
			}
			return Math.Abs(_left - _hidePosition.left) / _width;
		}
	}
}
