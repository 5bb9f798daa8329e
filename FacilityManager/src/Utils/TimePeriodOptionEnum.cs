/*
 * Preset time ranges. The numbers do not follow the order of the ranges' lengths, and None is 0.
 */
namespace FacilityManager.Utils
{
	public enum TimePeriodOptionEnum
    {
		None = 0,
		Last30Days = 1,
		Last60Days = 2,
		Last90Days = 3,
		Last6Months = 4,
		Last12Months = 5,
		Last14Days = 6,
		Last7Days = 7,
		Last5Days = 8,
		Last3Days = 9,
		Yesterday = 10,
		Today = 11,
	}
}
