/*
 * Checks one permission's status synchronously, or asynchronously requests one or more permissions
 * at once.
 */
using FacilityManager.Utils;
using System.Threading.Tasks;

namespace FacilityManager.Interfaces
{
	public interface IPermissions
	{
		bool CheckPermissionStatus(FMPermissionsEnum permission);
		Task<bool> RequestPermissionsAsync(params FMPermissionsEnum[] permissions);

	}
}
