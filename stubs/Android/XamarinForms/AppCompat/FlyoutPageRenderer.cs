// Stand-in for the Xamarin.Forms Android platform (AppCompat): the renderer of a FlyoutPage, a drawer layout holding the flyout
// and the detail. Which of them shows, and their appearing, is the platform's (PlatformNavigation).
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class FlyoutPageRenderer : AndroidX.DrawerLayout.Widget.DrawerLayout, IVisualElementRenderer
    {
        private FlyoutPage element;
        private bool disposed;

        public FlyoutPageRenderer(Context context) : base(context)
        {
        }

        VisualElement IVisualElementRenderer.Element => element;

        global::Android.Views.View IVisualElementRenderer.View => this;

        ViewGroup IVisualElementRenderer.ViewGroup => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        /// <summary>
        /// Only moves the PropertyChanged subscription and raises ElementChanged; the platform
        /// renderer also builds and adds the flyout and detail views here.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            FlyoutPage oldElement = this.element;
            if (oldElement != null)
                oldElement.PropertyChanged -= HandlePropertyChanged;
            this.element = element as FlyoutPage;
            if (this.element != null)
                this.element.PropertyChanged += HandlePropertyChanged;
            OnElementChanged(oldElement, this.element);
        }

        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            return Platform.GetNativeSize(element, widthConstraint, heightConstraint);
        }

        public void SetLabelFor(int? id)
        {
        }

        public void UpdateLayout()
        {
        }

        protected virtual void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(oldElement, newElement));
        }

        /// <summary>
        /// Empty and not calling base, so DrawerLayout lays out no child; the platform renderer
        /// calls the base layout.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            if (disposing && element != null)
            {
                element.PropertyChanged -= HandlePropertyChanged;
                if (Platform.GetRenderer(element) == this)
                    Platform.SetRenderer(element, null);
            }
            base.Dispose(disposing);
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ElementPropertyChanged?.Invoke(this, e);
        }
    }
}
