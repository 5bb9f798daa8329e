/*
 * Reads the current app's package information through the current activity's package manager: the
 * build is the integer version code as text, and the version is the version name string.
 */
using Android.Content.PM;
using FacilityManager.Interfaces;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(FacilityManager.Droid.Implementations.AppVersion_Droid))]

namespace FacilityManager.Droid.Implementations
{
  public class AppVersion_Droid : IAppVersion
  {
    public string GetAppBuild()
    {
      return CrossCurrentActivity.Current.Activity.PackageManager.GetPackageInfo(CrossCurrentActivity.Current.Activity.PackageName, 0).VersionCode.ToString();
    }

    public string GetAppVersion()
    {
      return CrossCurrentActivity.Current.Activity.PackageManager.GetPackageInfo(CrossCurrentActivity.Current.Activity.PackageName, 0).VersionName;
    }
  }
}
