using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TALRAREL.Mobile.Droid.Interfaces
{
    /// <summary>
    /// A page renderer that lets other code hook its element, layout and size changes.
    /// </summary>
    public interface IPageRenderer
    {
        Action<ElementChangedEventArgs<Page>> OnElementChangedEvent { get; set; }
        Action<bool, int, int, int, int> OnLayoutEvent { get; set; }
        Action<int, int, int, int> OnSizeChangedEvent { get; set; }
    }
}
