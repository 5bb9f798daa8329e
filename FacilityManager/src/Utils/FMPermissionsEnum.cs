/*
 * Permissions the app can check or request; Unknown is -1 and Camera is 0.
 */
namespace FacilityManager.Utils
{
	public enum FMPermissionsEnum
	{
		Unknown = -1,
		Camera = 0,
		Storage,
		Phone,
		GPS,
	}
}
