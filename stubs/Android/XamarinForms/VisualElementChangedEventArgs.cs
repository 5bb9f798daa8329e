// Stand-in for the Xamarin.Forms Android platform: ElementChanged as the IVisualElementRenderer interface
// raises it.
namespace Xamarin.Forms.Platform.Android
{
    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }
}
