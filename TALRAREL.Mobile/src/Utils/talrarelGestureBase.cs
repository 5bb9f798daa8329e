using System;
using Xamarin.Forms;
using Rect = TALRAREL.Mobile.Interfaces.Rect;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Holds shared drag state for the slide menu and tells the view whether it is shown.
    /// </summary>
    internal abstract class talrarelGestureBase
	{
		protected double _oldX;
		protected double _oldY;
		protected double _left;
		protected double _right;
		protected double _top;
		protected double _bottom;
		protected double _density = 1;
		protected bool _willShown = true;
		protected Rect _showPosition;
		protected Rect _hidePosition;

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
			MoveBy(x - _oldX, y - _oldY);
			_oldX = x;
			_oldY = y;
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

		protected void SetPosition(Rect position)
		{
			_left = position.left;
			_top = position.top;
			_right = position.right;
			_bottom = position.bottom;
		}

		/// <summary>
		/// Moves the menu along the edge it slides on by the finger's move.
		/// </summary>
		protected abstract void MoveBy(double dx, double dy);

		/// <summary>
		/// How far the menu is out, from 0 when hidden to 1 when fully shown.
		/// </summary>
		protected abstract double ShownRatio();

		/// <summary>
		/// The value, kept between the two ends in whichever order they come.
		/// </summary>
		protected static double Between(double value, double end1, double end2)
		{
			return Math.Max(Math.Min(end1, end2), Math.Min(Math.Max(end1, end2), value));
		}
	}
}
