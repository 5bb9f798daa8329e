/*
 * Static wrapper over the platform's IPermissionManager, found lazily through DependencyService
 * and shared by all calls. Each method forwards its arguments unchanged. When Get returns null,
 * the Task-returning methods return null instead of a Task, and OpenAppSettings returns false.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Utils
{
    public static class talrarelPermissionManager
    {
        /// <summary>
        /// With PublicationOnly, racing first calls may each call DependencyService.Get, but only
        /// one result is kept.
        /// </summary>
        static System.Lazy<IPermissionManager> permissions = new System.Lazy<IPermissionManager>(CreatePermissions, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        static IPermissionManager CreatePermissions()
        {
            return DependencyService.Get<IPermissionManager>();
        }

        public static Task<bool> ShouldShowRequestPermissionRationaleAsync(PermissionType permissionType)
        {
            return permissions?.Value?.ShouldShowRequestPermissionRationaleAsync(permissionType);
        }

        public static Task<PermissionStatus> CheckPermissionStatusAsync(PermissionType permissionType)
        {
            return permissions?.Value?.CheckPermissionStatusAsync(permissionType);
        }

        public static Task<Dictionary<PermissionType, PermissionStatus>> RequestPermissionsAsync(params PermissionType[] permissionTypes)
        {
            return permissions?.Value?.RequestPermissionsAsync(permissionTypes);
        }

        public static bool OpenAppSettings()
        {
            // The null-conditional chain gives a bool?, and ?? false turns it back into a bool.
            return permissions?.Value?.OpenAppSettings() ?? false;
        }
    }
}
