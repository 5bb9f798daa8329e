/*
 * Contracts for a sliding menu driven by drags. Rect holds four edge coordinates for the menu's
 * shown and hidden positions. IDragGesture receives drag begin, move and finish events, reports
 * layout through RequestLayout and background visibility through NeedShowBackgroundView, and
 * resizes for a talrarelSlideMenuView.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Interfaces
{
    struct Rect
    {
        public double left;
        public double top;
        public double right;
        public double bottom;
    }

    interface IDragGesture
    {
        void DragBegin(double x, double y);
        void DragMoving(double x, double y);
        void DragFinished();

        Action<double, double, double, double, double> RequestLayout { get; set; }
        void LayoutShowStatus();
        void LayoutHideStatus();

        Rect GetShowPosition();
        Rect GetHidePosition();
        void UpdateLayoutSize(talrarelSlideMenuView view);

        Action<bool, double> NeedShowBackgroundView { set; get; }
    }
}
