/*
 * Availability states with fixed values; Available is 0, the default.
 */
namespace FacilityManager.Utils
{
	public enum MobileStatusEnum
    {
		Available = 0,
		Unavailable = 1,
		Unknown = 2,
	}
}
