/*
 * Column data kinds with fixed values from 0 to 5.
 */
namespace FacilityManager.Utils
{
	public enum ColumnTypes
	{
		NUM = 0,
		INT = 1,
		MONEY = 2,
		DATE = 3,
		TEXT = 4,
		LIST = 5,
	}
}
