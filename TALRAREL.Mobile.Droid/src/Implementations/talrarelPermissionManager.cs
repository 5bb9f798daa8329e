/*
 * Answers permission questions on Android for the shared IPermissionManager interface, registered
 * with the Xamarin.Forms DependencyService. Each PermissionType is first turned into the runtime
 * permission names the app's manifest declares, and those names drive the status checks, the
 * rationale checks and the requests. The manifest is read from the package info and then cached.
 * RequestPermissionsAsync records already-granted and unresolvable types in a shared results
 * dictionary, asks the system for the rest under request code 25, and waits on a
 * TaskCompletionSource. OnRequestPermissionsResult must then receive the system callback for that
 * code; it adds the remaining outcomes and completes the task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using AndroidX.Core.App;

using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.talrarelPermissionManager))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class talrarelPermissionManager : IPermissionManager
    {
        /// <summary>
        /// Pending request, created just before the system request and completed by
        /// OnRequestPermissionsResult; null or already completed when nothing is outstanding.
        /// </summary>
        private TaskCompletionSource<Dictionary<PermissionType, PermissionStatus>> tcs;
        /// <summary>
        /// Outcomes of the current request, written by both RequestPermissionsAsync and the result
        /// callback; a new dictionary is made for each request, and this same instance is what the
        /// awaiting caller receives.
        /// </summary>
        private Dictionary<PermissionType, PermissionStatus> results;
        /// <summary>
        /// Permissions declared in the manifest, loaded on the first successful lookup and reused
        /// afterwards; stays null while loading fails, so the load is tried again on the next
        /// lookup.
        /// </summary>
        private IList<string> requestedPermissions;
        /// <summary>
        /// Request code sent with the system request; callbacks carrying any other code are
        /// ignored.
        /// </summary>
        private const int permissioncode = 25;
        /// <summary>
        /// Guards additions to results, which come from both the requesting method and the system
        /// callback.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// True when the system says a rationale should be shown for at least one declared name of
        /// the type; false when there is no current activity, the type has no mapping, or none of
        /// its names are declared.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(PermissionType permission)
        {
            var activity = TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.Activity;
            if (activity == null)
                return Task.FromResult(false);

            var manifestNames = GetManifestNames(permission);
            if (manifestNames == null)
                return Task.FromResult(false);

            if (manifestNames.Count == 0)
                return Task.FromResult(false);

            // One name is enough: for Contacts, a rationale for ReadContacts alone returns true
            // without checking WriteContacts.
            foreach (var name in manifestNames)
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, name))
                    return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }
        /// <summary>
        /// Granted only when every declared name of the type is granted; the first name that is not
        /// granted makes the whole type Denied.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(PermissionType permission)
        {
            var manifestNames = GetManifestNames(permission);


            // Null means the type has no Android runtime permission in GetManifestNames, so it
            // counts as granted.
            if (manifestNames == null)
                return Task.FromResult(PermissionStatus.Granted);

            // Empty means the type is known but none of its names are declared, so its status
            // cannot be determined.
            if (manifestNames.Count == 0)
                return Task.FromResult(PermissionStatus.Unknown);

            var context = TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.Activity ?? TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.AppContext;


            if (context == null)
                return Task.FromResult(PermissionStatus.Unknown);


            var ver = context.ApplicationInfo.TargetSdkVersion;
            // Apps targeting below Android 6.0 (API 23) are checked with PermissionChecker, newer
            // targets with ContextCompat; either way only granted or not granted matters.
            var isLegacy = ver < Android.OS.BuildVersionCodes.M;


            foreach (var p in manifestNames)
            {
                if (isLegacy)
                {
                    if (AndroidX.Core.Content.PermissionChecker.CheckSelfPermission(context, p) != AndroidX.Core.Content.PermissionChecker.PermissionGranted)
                        return Task.FromResult(PermissionStatus.Denied);

                }
                else
                {
                    if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(context, p) == Android.Content.PM.Permission.Granted)
                        continue;

                    return Task.FromResult(PermissionStatus.Denied);
                }
            }


            return Task.FromResult(PermissionStatus.Granted);
        }
        /// <summary>
        /// Resolves each requested type to Granted, Denied or Unknown. Types that are already
        /// granted, or that have no declared names, are answered at once, and the rest go into one
        /// system request whose outcome arrives through OnRequestPermissionsResult. Example: Camera
        /// (granted) plus Location (coarse and fine declared, neither granted) adds Camera=Granted
        /// now and requests both location names.
        /// </summary>
        public async Task<Dictionary<PermissionType, PermissionStatus>> RequestPermissionsAsync(params PermissionType[] permissions)
        {
            var activity = TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.Activity;

            // A previous request still waiting for its callback is cancelled, so that caller's
            // await throws TaskCanceledException instead of waiting forever.
            if (tcs != null && !tcs.Task.IsCompleted)
            {
                tcs.SetCanceled();
                tcs = null;
            }

            lock (locker)
                results = new Dictionary<PermissionType, PermissionStatus>();

            // Without an activity no request can be made, so every requested type is reported as
            // Unknown.
            if (activity == null)
            {
                foreach (var p in permissions)
                {
                    lock (locker)
                    {
                        // ContainsKey keeps the first outcome when the same type is passed more
                        // than once.
                        if (!results.ContainsKey(p))
                            results.Add(p, PermissionStatus.Unknown);
                    }
                }

                return results;
            }

            var manifestNames = new List<string>();
            foreach (var p in permissions)
            {
                // CheckPermissionStatusAsync always returns an already completed task, so this
                // await does not yield.
                var status = await CheckPermissionStatusAsync(p);

                if (status == PermissionStatus.Granted)
                {
                    lock (locker)
                    {
                        if (!results.ContainsKey(p))
                            results.Add(p, PermissionStatus.Granted);
                    }

                    continue;
                }

                // A type reaching here with no declared names got Unknown from the check above and
                // cannot be requested.
                var names = GetManifestNames(p);
                if (names == null || names.Count == 0)
                {
                    lock (locker)
                    {
                        if (!results.ContainsKey(p))
                            results.Add(p, PermissionStatus.Unknown);
                    }

                    continue;
                }

                manifestNames.AddRange(names);
            }

            // Nothing is left to ask for, so the results are already complete and no callback is
            // awaited.
            if (manifestNames.Count == 0)
                return results;

            // Created before RequestPermissions so that the callback finds a pending task to
            // complete.
            tcs = new TaskCompletionSource<Dictionary<PermissionType, PermissionStatus>>();

            ActivityCompat.RequestPermissions(activity, manifestNames.ToArray(), permissioncode);


            return await tcs.Task;
        }
        /// <summary>
        /// Handles the system's answer to a request made by RequestPermissionsAsync. permissions
        /// and grantResults are parallel arrays: each name is mapped back to a PermissionType and
        /// its grant is recorded, with the first result per type winning. The pending task is then
        /// completed with results.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode != permissioncode)
                return;

            if (tcs == null)
                return;

            for (var i = 0; i < permissions.Length; i++)
            {
                // Once the task has completed, a repeated callback leaves the results alone.
                if (tcs.Task.Status == TaskStatus.RanToCompletion)
                    return;

                var p = GetPermissionForManifestName(permissions[i]);
                if (p == PermissionType.Unknown)
                    continue;

                lock (locker)
                {
                    // Microphone and Speech share RecordAudio, so its outcome is also stored under
                    // Speech, which the reverse mapping never returns.
                    if (p == PermissionType.Microphone)
                    {
                        if (!results.ContainsKey(PermissionType.Speech))
                            results.Add(PermissionType.Speech, grantResults[i] == Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
                    }
                    else if (p == PermissionType.LocationWhenInUse)
                    {
                        // Coarse and fine location both map to LocationWhenInUse, so the first
                        // location name's outcome also fills Location and LocationAlways. Example:
                        // coarse granted then fine denied gives Granted for all three keys,
                        // because the fine result is never added.
                        if (!results.ContainsKey(PermissionType.Location))
                            results.Add(PermissionType.Location, grantResults[i] == Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);

                        if (!results.ContainsKey(PermissionType.LocationAlways))
                            results.Add(PermissionType.LocationAlways, grantResults[i] == Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
                    }

                    if (!results.ContainsKey(p))
                        results.Add(p, grantResults[i] == Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
                }
            }

            // TrySetResult does not throw if the task has already completed or been cancelled.
            tcs.TrySetResult(results);
        }
        /// <summary>
        /// Reverse of GetManifestNames: maps one manifest name to its PermissionType, or to
        /// Unknown. The two tables must be kept in step when a type is added.
        /// </summary>
        static PermissionType GetPermissionForManifestName(string permission)
        {
            switch (permission)
            {
                case Manifest.Permission.Camera:
                    return PermissionType.Camera;
                case Manifest.Permission.ReadContacts:
                case Manifest.Permission.WriteContacts:
                case Manifest.Permission.GetAccounts:
                    return PermissionType.Contacts;
                case Manifest.Permission.AccessCoarseLocation:
                case Manifest.Permission.AccessFineLocation:
                    return PermissionType.LocationWhenInUse;
                case Manifest.Permission.RecordAudio:
                    return PermissionType.Microphone;
                case Manifest.Permission.ReadPhoneState:
                case Manifest.Permission.CallPhone:
                case Manifest.Permission.ReadCallLog:
                case Manifest.Permission.WriteCallLog:
                case "com.android.voicemail.permission.ADD_VOICEMAIL":
                case Manifest.Permission.UseSip:
                case Manifest.Permission.ProcessOutgoingCalls:
                    return PermissionType.Phone;
                case Manifest.Permission.BodySensors:
                    return PermissionType.Sensors;
                case Manifest.Permission.SendSms:
                case Manifest.Permission.ReceiveSms:
                case Manifest.Permission.ReadSms:
                case Manifest.Permission.ReceiveWapPush:
                case Manifest.Permission.ReceiveMms:
                    return PermissionType.Sms;
                case Manifest.Permission.ReadExternalStorage:
                case Manifest.Permission.WriteExternalStorage:
                    return PermissionType.Storage;
                default:
                    return PermissionType.Unknown;
            }
        }
        /// <summary>
        /// Lists the declared manifest names of a type, in a fixed order. Returns null for a type
        /// with no case here and an empty list when none of its names are declared; callers treat
        /// null as Granted and empty as Unknown.
        /// </summary>
        private List<string> GetManifestNames(PermissionType permission)
        {
            var manifestNames = new List<string>();

            switch (permission)
            {
                case PermissionType.Camera:
                    if (HasPermissionInManifest(Manifest.Permission.Camera))
                        manifestNames.Add(Manifest.Permission.Camera);
                    break;
                case PermissionType.Contacts:
                    if (HasPermissionInManifest(Manifest.Permission.ReadContacts))
                        manifestNames.Add(Manifest.Permission.ReadContacts);

                    if (HasPermissionInManifest(Manifest.Permission.WriteContacts))
                        manifestNames.Add(Manifest.Permission.WriteContacts);

                    if (HasPermissionInManifest(Manifest.Permission.GetAccounts))
                        manifestNames.Add(Manifest.Permission.GetAccounts);
                    break;
                case PermissionType.LocationWhenInUse:
                case PermissionType.Location:
                case PermissionType.LocationAlways:
                    if (HasPermissionInManifest(Manifest.Permission.AccessCoarseLocation))
                        manifestNames.Add(Manifest.Permission.AccessCoarseLocation);

                    if (HasPermissionInManifest(Manifest.Permission.AccessFineLocation))
                        manifestNames.Add(Manifest.Permission.AccessFineLocation);

                    break;
                case PermissionType.Microphone:
                case PermissionType.Speech:
                    if (HasPermissionInManifest(Manifest.Permission.RecordAudio))
                        manifestNames.Add(Manifest.Permission.RecordAudio);

                    break;
                case PermissionType.Phone:
                    if (HasPermissionInManifest(Manifest.Permission.ReadPhoneState))
                        manifestNames.Add(Manifest.Permission.ReadPhoneState);

                    if (HasPermissionInManifest(Manifest.Permission.CallPhone))
                        manifestNames.Add(Manifest.Permission.CallPhone);

                    if (HasPermissionInManifest(Manifest.Permission.ReadCallLog))
                        manifestNames.Add(Manifest.Permission.ReadCallLog);

                    if (HasPermissionInManifest(Manifest.Permission.WriteCallLog))
                        manifestNames.Add(Manifest.Permission.WriteCallLog);

                    if (HasPermissionInManifest("com.android.voicemail.permission.ADD_VOICEMAIL"))
                        manifestNames.Add("com.android.voicemail.permission.ADD_VOICEMAIL");

                    if (HasPermissionInManifest(Manifest.Permission.UseSip))
                        manifestNames.Add(Manifest.Permission.UseSip);

                    if (HasPermissionInManifest(Manifest.Permission.ProcessOutgoingCalls))
                        manifestNames.Add(Manifest.Permission.ProcessOutgoingCalls);

                    break;
                case PermissionType.Sensors:
                    if (HasPermissionInManifest(Manifest.Permission.BodySensors))
                        manifestNames.Add(Manifest.Permission.BodySensors);

                    break;
                case PermissionType.Sms:
                    if (HasPermissionInManifest(Manifest.Permission.SendSms))
                        manifestNames.Add(Manifest.Permission.SendSms);

                    if (HasPermissionInManifest(Manifest.Permission.ReceiveSms))
                        manifestNames.Add(Manifest.Permission.ReceiveSms);

                    if (HasPermissionInManifest(Manifest.Permission.ReadSms))
                        manifestNames.Add(Manifest.Permission.ReadSms);

                    if (HasPermissionInManifest(Manifest.Permission.ReceiveWapPush))
                        manifestNames.Add(Manifest.Permission.ReceiveWapPush);

                    if (HasPermissionInManifest(Manifest.Permission.ReceiveMms))
                        manifestNames.Add(Manifest.Permission.ReceiveMms);

                    break;
                case PermissionType.Storage:
                    if (HasPermissionInManifest(Manifest.Permission.ReadExternalStorage))
                        manifestNames.Add(Manifest.Permission.ReadExternalStorage);

                    if (HasPermissionInManifest(Manifest.Permission.WriteExternalStorage))
                        manifestNames.Add(Manifest.Permission.WriteExternalStorage);

                    break;
                default:
                    return null;
            }
            return manifestNames;
        }
        /// <summary>
        /// Checks, ignoring case, whether the package info lists the name among the app's requested
        /// permissions; any exception is written to the console and answered as false.
        /// </summary>
        bool HasPermissionInManifest(string permission)
        {
            try
            {
                // Once the list is cached, the package manager is not queried again.
                if (requestedPermissions != null)
                    return requestedPermissions.Any(r => r.Equals(permission, StringComparison.OrdinalIgnoreCase));

                var context = TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.Activity ?? TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.AppContext;

                if (context == null)
                    return false;

                var info = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Permissions);

                if (info == null)
                    return false;

                requestedPermissions = info.RequestedPermissions;

                if (requestedPermissions == null)
                    return false;

                return requestedPermissions.Any(r => r.Equals(permission, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                
                Console.Write("Unable to check manifest for permission: " + ex);
            }

            return false;
        }


        /// <summary>
        /// Opens the system app-details settings screen for this package, where the user can change
        /// permissions. Returns false when no context is available or the start throws; true only
        /// means the start call did not throw.
        /// </summary>
        public bool OpenAppSettings()
        {
            var context = TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.Activity ?? TALRAREL.Mobile.Droid.Utils.talrarelCurrentActivity.Current.AppContext;
            if (context == null)
                return false;

            try
            {
                var intent = new Intent();
                intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                intent.AddCategory(Intent.CategoryDefault);
                intent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName));
                // NewTask is needed when the context is the application context rather than an
                // activity; NoHistory and ExcludeFromRecents keep the settings screen out of the
                // back stack and the recent apps list.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.AddFlags(ActivityFlags.NoHistory);
                intent.AddFlags(ActivityFlags.ExcludeFromRecents);
                context.StartActivity(intent);
                return true;
            }
            catch
            {
                return false;
            }


        }

    }

}
