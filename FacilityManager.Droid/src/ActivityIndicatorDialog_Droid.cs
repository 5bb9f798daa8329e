/*
 * Shows a full-screen, non-cancelable Android dialog whose content is the native view rendered
 * from a Xamarin.Forms loading page built with the given message. Each show builds a fresh page
 * and dialog, dismissing any dialog that is still showing. Hide dismisses whichever dialog was
 * built last. The dialog field is the only state shared between showing and hiding.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using FacilityManager.Droid;
using FacilityManager.Interfaces;
using FacilityManager.Pages;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(ActivityIndicatorDialog_Droid))]
namespace FacilityManager.Droid
{
  internal static class PlatformExtension
  {
    public static IVisualElementRenderer GetOrCreateRenderer(this VisualElement bindable)
    {
      // Reuses the renderer already attached to the element; when there is none, it creates one
      // against the current activity and attaches it, so later lookups find the same renderer.
      var renderer = Platform.GetRenderer(bindable);
      if (renderer == null)
      {
        renderer = Platform.CreateRendererWithContext(bindable, CrossCurrentActivity.Current.Activity);
        Platform.SetRenderer(bindable, renderer);
      }

      return renderer;
    }
  }

  public class ActivityIndicatorDialog_Droid : IActivityIndicatorDialog
  {
    Android.Views.View mNativeView;
    Android.App.Dialog mDialog;

    private void InitActivityIndicatorPage(string message)
    {
      ActivityIndicatorDialogPage mPage = new ActivityIndicatorDialogPage(message);
      // The page is parented to the main page and laid out at the main page's width and height
      // before rendering, so its native view gets those dimensions.
      mPage.Parent = Xamarin.Forms.Application.Current.MainPage;
      mPage.Layout(new Rectangle(0, 0, Xamarin.Forms.Application.Current.MainPage.Width, Xamarin.Forms.Application.Current.MainPage.Height));
      var vRenderer = mPage.GetOrCreateRenderer();
      mNativeView = vRenderer.View;


      // The old dialog is dismissed before the field is overwritten, since afterwards
      // HideActivityIndicatorDialog could no longer reach it.
      if (mDialog != null && mDialog.IsShowing)
      {
        mDialog.Dismiss();
      }
      mDialog = new Android.App.Dialog(CrossCurrentActivity.Current.Activity);
      mDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
      // The back key cannot close the dialog, so only HideActivityIndicatorDialog removes it.
      mDialog.SetCancelable(false);
      mDialog.SetContentView(mNativeView);
      var window = mDialog.Window;
      // The window fills the screen, has no dimming and has a transparent background, so only the
      // page's own content is visible over the app.
      window.SetLayout(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
      window.ClearFlags(WindowManagerFlags.DimBehind);
      window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
    }

    public void ShowActivityIndicatorDialog(string message = null)
    {
      InitActivityIndicatorPage(message);
      if (mDialog != null)
      {
        try
        {
          // Exceptions from Show are swallowed, so the caller gets no error when the dialog cannot
          // be displayed.
          mDialog.Show();
        }
        catch (Exception)
        {
        }
      }
    }

    public void HideActivityIndicatorDialog()
    {
      if (mDialog != null)
      {
        try
        {
          mDialog.Dismiss();
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
