/*
 * Async permission contract. It checks one permission's status, asks whether a rationale should be
 * shown, requests several permissions and returns a status for each type, and opens the app
 * settings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Interfaces
{
    public interface IPermissionManager
    {
        Task<bool> ShouldShowRequestPermissionRationaleAsync(PermissionType permissionType);

        Task<PermissionStatus> CheckPermissionStatusAsync(PermissionType permissionType);
        Task<Dictionary<PermissionType, PermissionStatus>> RequestPermissionsAsync(params PermissionType[] permissionTypes);

        bool OpenAppSettings();
    }
}
