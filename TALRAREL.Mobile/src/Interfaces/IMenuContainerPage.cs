/*
 * Page contract that holds a slide menu and the actions that show and hide it.
 */
using System;
using TALRAREL.Mobile.Views;

namespace TALRAREL.Mobile.Interfaces
{
    public interface IMenuContainerPage
    {
        talrarelSlideMenuView SlideMenu { get; set; }
        Action ShowMenuAction { get; set; }
        Action HideMenuAction { get; set; }
    }
}
