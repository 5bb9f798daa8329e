/*
 * Maps app permission values to Android manifest permission names, reports whether all of them are
 * granted, and prompts for them. A prompt's task lives in a static field and is completed by
 * OnRequestPermissionsResult when the result arrives with request code 9001.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using FacilityManager.Interfaces;
using FacilityManager.Utils;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Exception = System.Exception;

[assembly: Xamarin.Forms.Dependency(typeof(FacilityManager.Droid.Permissions_Droid))]

namespace FacilityManager.Droid
{
  public class Permissions_Droid : IPermissions
  {
    public static readonly int PERMISSION_REQUEST_CODE = 9001;
    static object locker = new object();
    /// <summary>
    /// Only one request can be pending. A new request cancels the previous one, so its awaiting
    /// caller sees a TaskCanceledException.
    /// </summary>
    static TaskCompletionSource<bool> tcs;

    public bool CheckPermissionStatus(FMPermissionsEnum permission)
    {
      var manifestPerms = GetManifestNames(permission);

      if (manifestPerms == null) return true;

      // A value with no mapped permissions counts as not granted here, while
      // RequestPermissionsAsync skips it.
      if (manifestPerms.Count == 0) return false;

      foreach (var perm in manifestPerms)
      {
        if (ContextCompat.CheckSelfPermission(CrossCurrentActivity.Current.Activity, perm) != (int)Permission.Granted)
          return false;
      }

      return true;
    }

    public async Task<bool> RequestPermissionsAsync(params FMPermissionsEnum[] permissions)
    {
      if (tcs != null && !tcs.Task.IsCompleted)
      {
        tcs.SetCanceled();
        tcs = null;
      }

      var requestList = new List<string>();

      foreach (var p in permissions)
      {
        var l = GetManifestNames(p);
        if (l != null && l.Count > 0)
          requestList.AddRange(l);
      }

      // Returns true without prompting when nothing maps to a manifest permission, for example
      // when only unmapped values are passed.
      if (requestList.Count == 0)
        return true;

      tcs = new TaskCompletionSource<bool>();

      ActivityCompat.RequestPermissions(CrossCurrentActivity.Current.Activity, requestList.ToArray(), PERMISSION_REQUEST_CODE);

      return await tcs.Task;
    }

    public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
      // Results are forwarded to Xamarin.Essentials before the request-code check, so its own
      // permission requests complete too.
      Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

      if (requestCode != PERMISSION_REQUEST_CODE) return;
      if (tcs == null) return;

      // An empty result, such as from an interrupted request, yields false.
      var allGranted = grantResults.Length > 0;

      for (int i = 0; i < permissions.Length; i++)
      {
        // A request cancelled in the meantime is left without a result.
        if (tcs.Task.Status == TaskStatus.Canceled)
          return;

        if (grantResults[i] != Permission.Granted)
          allGranted = false;
      }

      // True only when every permission in the result was granted; an empty result counts as false.
      tcs.TrySetResult(allGranted);
    }

    /// <summary>
    /// Camera also needs storage writes and GPS asks for both coarse and fine location. Unlisted
    /// values return an empty list.
    /// </summary>
    List<string> GetManifestNames(FMPermissionsEnum permission)
    {
      var l = new List<string>();

      switch (permission)
      {
        case FMPermissionsEnum.Camera:
          l.Add(Android.Manifest.Permission.Camera);
          l.Add(Android.Manifest.Permission.WriteExternalStorage);
          break;
        case FMPermissionsEnum.GPS:
          l.Add(Android.Manifest.Permission.AccessCoarseLocation);
          l.Add(Android.Manifest.Permission.AccessFineLocation);
          break;
        case FMPermissionsEnum.Phone:
          l.Add(Android.Manifest.Permission.CallPhone);
          break;
        case FMPermissionsEnum.Storage:
          l.Add(Android.Manifest.Permission.ReadExternalStorage);
          l.Add(Android.Manifest.Permission.WriteExternalStorage);
          break;
      }

      return l;
    }
  }
}
