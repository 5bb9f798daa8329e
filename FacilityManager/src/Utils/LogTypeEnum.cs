/*
 * Log filters; All is 0, the default.
 */
namespace FacilityManager.Utils
{
	public enum LogTypeEnum
	{
		All = 0,
		WO,
		PM,
		Insp
	}
}
