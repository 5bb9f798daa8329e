/*
 * Reports the device manufacturer, the model and the OS release string from Android build
 * properties, with the platform name fixed as "Android", for shared code through the dependency
 * service.
 */
using FacilityManager.Droid;
using FacilityManager.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceInfo_Droid))]
namespace FacilityManager.Droid
{
  public class DeviceInfo_Droid : IDeviceInfo
  {
    public string GetDeviceManufacturer()
    {
      return Android.OS.Build.Manufacturer;
    }

    public string GetDeviceModel()
    {
      return Android.OS.Build.Model;
    }

    public string GetDevicePlatform()
    {
      return "Android";
    }

    public string GetDevicePlatformVersion()
    {
      return Android.OS.Build.VERSION.Release;
    }
  }
}
