/*
 * Removes every cookie held by the Android WebView cookie manager, and is exposed to shared code
 * through the Xamarin.Forms dependency service.
 */
using Android.Webkit;
using FacilityManager.Droid;
using FacilityManager.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ClearCookies_Droid))]
namespace FacilityManager.Droid
{
  public class ClearCookies_Droid : IClearCookies
  {

    public void ClearAllCookies()
    {
      CookieManager cookieManager = CookieManager.Instance;
      cookieManager.RemoveAllCookie();
    }
  }
}
