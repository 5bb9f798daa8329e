/*
 * Picks the drag handler for a slide menu from its slide direction and passes the screen density
 * through.
 */
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Utils
{
    internal class talrarelDragGestureFactory
	{
		internal static IDragGesture GetGestureByView(talrarelSlideMenuView view, double density = 1)
		{
			// Top and bottom directions, and any unlisted value, get the vertical gesture; left
			// and right get the horizontal one.
			switch (view.SliderOrientations)
			{
				case SliderOrientation.TopToBottom:
					return new talrarelVerticalGesture(view, density);
				case SliderOrientation.BottomToTop:
					return new talrarelVerticalGesture(view, density);
				case SliderOrientation.LeftToRight:
					return new talrarelHorizontalGestures(view, density);
				case SliderOrientation.RightToLeft:
					return new talrarelHorizontalGestures(view, density);
				default:
					return new talrarelVerticalGesture(view, density);
			}
		}

	}
}
