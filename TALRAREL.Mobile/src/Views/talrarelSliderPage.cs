/*
 * Sizes a slide-in panel from the screen size and any requested dimensions, then passes the
 * orientation and content view on to the base slide menu. A full-screen panel takes the whole
 * screen. Otherwise each axis uses the explicit size capped at the screen size. If no size is
 * given, the axis the panel slides along gets a fixed default cap, and the other axis spans the
 * screen.
 */
namespace TALRAREL.Mobile.Views
{
    public class talrarelSliderPage : talrarelSlideMenuView
    {
        public talrarelSliderPage(Xamarin.Forms.View view, SliderOrientation sliderOrientation, double sliderHeight = 0, double sliderWidth = 0, bool isFullScreen = true, double leftMargin = 0)
        {
            IsFullScreen = isFullScreen;
            LeftMargin = leftMargin;

            // Only the non-full-screen path reads sliderWidth and sliderHeight.
            if (!IsFullScreen)
            {
                if (sliderWidth > 0)
                {
                    // An explicit width never exceeds the screen width: with a 360 screen, 500
                    // gives 360 and 280 gives 280.
                    WidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth > sliderWidth ? sliderWidth : TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth;
                }
                else
                {
                    if (sliderOrientation == SliderOrientation.LeftToRight || sliderOrientation == SliderOrientation.RightToLeft)
                    {
                        // If ScreenWidth is zero or negative, the fixed 300 is used instead of a
                        // screen-based value.
                        if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth <= 0)
                        {
                            WidthRequest = 300;
                        }
                        else
                        {
                            // Horizontal sliders are capped at 300: a 414 screen gives 300, and a
                            // 280 screen gives 280.
                            WidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth > 300 ? 300 : TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth;
                        }

                    }
                    else
                    {
                        // A vertical slider with no explicit width spans the full screen width.
                        WidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth;
                    }
                }
                if (sliderHeight > 0)
                {
                    HeightRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight > sliderHeight ? sliderHeight : TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight;
                }
                else
                {
                    if (sliderOrientation == SliderOrientation.BottomToTop || sliderOrientation == SliderOrientation.TopToBottom)
                    {

                        // Same fallback as the width, with 400 in place of 300.
                        if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight <= 0)
                        {
                            HeightRequest = 400;
                        }
                        else
                        {
                            // Vertical sliders are capped at 400: a 736 screen gives 400, and a
                            // 320 screen gives 320.
                            HeightRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight > 400 ? 400 : TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight;
                        }
                    }
                    else
                    {
                        HeightRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight;
                    }
                }
            }
            else
            {

                // Full screen ignores sliderHeight and sliderWidth entirely.
                HeightRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight;
                WidthRequest = TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth;
            }
            SliderOrientations = sliderOrientation;
            Content = view;
        }
    }
}
