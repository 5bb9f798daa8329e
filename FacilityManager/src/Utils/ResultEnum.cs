/*
 * Pass is 1 and Fail is 2, so Unset is 0, the enum's default value.
 */
namespace FacilityManager.Utils
{
	public enum ResultEnum
	{
		Pass = 1,
		Fail,
		Unset = 0
	}
}
