/*
 * Page contract that keeps slide popups in a dictionary keyed by string. ShowPopupAction takes a
 * string, and HidePopupAction takes no argument.
 */
using System;
using System.Collections.Generic;

using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Interfaces
{
    public interface IPopupContainerPage
    {
        Dictionary<string, talrarelSlidePopupView> PopupViews { get; set; }
        Action<string> ShowPopupAction { get; set; }
        Action HidePopupAction { get; set; }
    }
}
