using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Shows a page's slide menu natively, over the page's renderer, on the edge it slides in from,
    /// instead of inside the page's own layout. Init takes over the page's ShowMenuAction and
    /// HideMenuAction.
    /// </summary>
    public class talrarelSlideOverKitHandler
    {
        IVisualElementRenderer pageRenderer;
        IMenuContainerPage menuContainer;

        /// <summary>
        /// A menu over a master-detail's detail page covers that page only; the drawer keeps its
        /// own place, so both cases lay the menu out over the page renderer.
        /// </summary>
        public void Init(IVisualElementRenderer pageRenderer, IMenuContainerPage menuContainer, bool isInMasterDetail)
        {
            this.pageRenderer = pageRenderer;
            this.menuContainer = menuContainer;

            menuContainer.ShowMenuAction = ShowMenu;
            menuContainer.HideMenuAction = HideMenu;
        }

        void ShowMenu()
        {
            talrarelSlideMenuView menu = menuContainer.SlideMenu;
            if (menu == null || pageRenderer?.ViewGroup == null)
                return;

            // The menu belongs to the page for its bindings and resources, and gets renderers for
            // itself and everything in it.
            menu.Parent = pageRenderer.Element;
            foreach (VisualElement element in VisualElementsOf(menu))
            {
                if (Platform.GetRenderer(element) == null)
                    Platform.SetRenderer(element, Platform.CreateRendererWithContext(element, pageRenderer.View.Context));
            }

            var menuView = Platform.GetRenderer(menu).View;
            if (menuView.Parent != pageRenderer.ViewGroup)
            {
                (menuView.Parent as Android.Views.ViewGroup)?.RemoveView(menuView);
                pageRenderer.ViewGroup.AddView(menuView);
            }
            LayoutMenu(menu, menuView);
        }

        void HideMenu()
        {
            talrarelSlideMenuView menu = menuContainer.SlideMenu;
            if (menu == null)
                return;

            var menuRenderer = Platform.GetRenderer(menu);
            if (menuRenderer?.View.Parent is Android.Views.ViewGroup parent)
                parent.RemoveView(menuRenderer.View);
            foreach (VisualElement element in VisualElementsOf(menu))
                Platform.GetRenderer(element)?.Dispose();
            if (menu.Parent == pageRenderer?.Element)
                menu.Parent = null;
        }

        /// <summary>
        /// Places the menu in the page's area (device-independent units for the Forms layout,
        /// pixels for the native view): a full-screen menu fills it; otherwise the menu keeps its
        /// requested width (left or right edge) or height (top or bottom edge), and stretches the
        /// other way. LeftMargin moves it right.
        /// </summary>
        void LayoutMenu(talrarelSlideMenuView menu, Android.Views.View menuView)
        {
            VisualElement page = pageRenderer.Element;
            double pageWidth = page.Width > 0 ? page.Width : Application.Current?.MainPage?.Width ?? 0;
            double pageHeight = page.Height > 0 ? page.Height : Application.Current?.MainPage?.Height ?? 0;

            Rectangle bounds = new Rectangle(0, 0, pageWidth, pageHeight);
            if (!menu.IsFullScreen)
            {
                SizeRequest request = menu.Measure(pageWidth, pageHeight, MeasureFlags.IncludeMargins);
                double width = menu.WidthRequest > 0 ? menu.WidthRequest : request.Request.Width;
                double height = menu.HeightRequest > 0 ? menu.HeightRequest : request.Request.Height;
                width = System.Math.Min(width, pageWidth);
                height = System.Math.Min(height, pageHeight);

                switch (menu.SliderOrientations)
                {
                    case SliderOrientation.LeftToRight:
                        bounds = new Rectangle(0, 0, width, pageHeight);
                        break;
                    case SliderOrientation.RightToLeft:
                        bounds = new Rectangle(pageWidth - width, 0, width, pageHeight);
                        break;
                    case SliderOrientation.TopToBottom:
                        bounds = new Rectangle(0, 0, pageWidth, height);
                        break;
                    case SliderOrientation.BottomToTop:
                    default:
                        bounds = new Rectangle(0, pageHeight - height, pageWidth, height);
                        break;
                }
            }
            bounds.X += menu.LeftMargin;

            menu.Layout(bounds);

            float density = menuView.Resources.DisplayMetrics.Density;
            menuView.Layout((int)(bounds.X * density), (int)(bounds.Y * density), (int)(bounds.Right * density), (int)(bounds.Bottom * density));
        }

        static IEnumerable<VisualElement> VisualElementsOf(Element element)
        {
            if (element is VisualElement visual)
                yield return visual;
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                foreach (VisualElement descendant in VisualElementsOf(child))
                    yield return descendant;
            }
        }
    }
}
