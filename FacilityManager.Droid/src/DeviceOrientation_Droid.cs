/*
 * Changes the allowed screen orientation of whichever activity is current at call time by setting
 * its RequestedOrientation, and each call replaces the previous setting.
 */
using FacilityManager.Droid;
using FacilityManager.Interfaces;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceOrientation_Droid))]
namespace FacilityManager.Droid
{
  public class DeviceOrientation_Droid : IDeviceOrientation
  {

    public void SetLandscape()
    {
      // Fixed landscape ignores the sensor. SetSensorLandscape instead lets the device switch
      // between the two landscape directions.
      CrossCurrentActivity.Current.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
    }

    public void SetFullUser()
    {
      // accepts landscape and portrait
      CrossCurrentActivity.Current.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.FullUser;
    }

    public void SetPortrait()
    {
      // specializes on portrait mode only.
      CrossCurrentActivity.Current.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
    }

    public void SetSensorLandscape()
    {
      CrossCurrentActivity.Current.Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape;
    }
  }
}
