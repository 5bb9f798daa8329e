// Stand-in for the Xamarin.Forms Android platform: what every renderer is to the platform, the native view
// that shows a Forms element.
using System;
using System.ComponentModel;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        global::Android.Views.ViewGroup ViewGroup { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);

        void SetElement(VisualElement element);

        void SetLabelFor(int? id);

        void UpdateLayout();
    }
}
