using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using FacilityManager.Droid.Utils;
using Plugin.CurrentActivity;
using TALRAREL.Mobile.Droid;
using TALRAREL.Mobile.Droid.Implementations;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;

namespace FacilityManager.Droid
{
  /// <summary>
  /// The launcher activity: starts Forms and the app, and hands activity and permission results
  /// on to the platform services that wait for them.
  /// </summary>
  [Activity(Name = "facilitymanager.droid.MainActivity", Label = "FacilityManager", Icon = "@drawable/icon", MainLauncher = true,
    LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.UiMode)]
  public class MainActivity : talrarelMainActivity
  {
    /// <summary>
    /// The channel FMFirebaseMessagingService posts to.
    /// </summary>
    const string NotificationChannelId = "fm_notifications";

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      // FacilityManager.Droid's services find the activity through Plugin.CurrentActivity, TALRAREL.Mobile.Droid's through
      // talrarelCurrentActivity (set up by the base class).
      CrossCurrentActivity.Current.Init(this, savedInstanceState);
      Xamarin.Essentials.Platform.Init(this, savedInstanceState);
      Forms.Init(this, savedInstanceState);

      CreateNotificationChannel();

      LoadApplication(new App());
    }

    /// <summary>
    /// From API 26 a notification needs a channel, or it is not shown.
    /// </summary>
    void CreateNotificationChannel()
    {
      if (Build.VERSION.SdkInt < BuildVersionCodes.O)
        return;

      var channel = new NotificationChannel(NotificationChannelId, "FacilityManager", NotificationImportance.Default);
      var notificationManager = (NotificationManager)GetSystemService(NotificationService);
      notificationManager.CreateNotificationChannel(channel);
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);

      // Only the camera provider's own requests; it has nothing waiting for any other.
      if (requestCode == (int)ActivityRequestCodeEnum.CameraImage || requestCode == (int)ActivityRequestCodeEnum.GalleryImage)
        FMCameraProvider_Droid.OnResult(requestCode, resultCode, data);
      else if (requestCode == (int)ActivityRequestCodeEnum.AttachmentRequestCode)
        Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
      // Permissions_Droid also hands every result on to Xamarin.Essentials.
      Permissions_Droid.OnRequestPermissionsResult(requestCode, permissions, grantResults);
      (DependencyService.Get<IPermissionManager>() as talrarelPermissionManager)?.OnRequestPermissionsResult(requestCode, permissions, grantResults);

      base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }
  }
}
