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
		Rect _showPosition;
		Rect _hidePosition;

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
			double top = _top + (y - _oldY);
			_oldX = x;
			_oldY = y;

			double min = Math.Min(_showPosition.top, _hidePosition.top);
			double max = Math.Max(_showPosition.top, _hidePosition.top);
			top = Math.Max(min, Math.Min(max, top));

			_top = top;
			_bottom = top + _height;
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
			if (_height <= 0)
			{
				return 0;
			}
			return Math.Abs(_top - _hidePosition.top) / _height;
		}
	}
}
