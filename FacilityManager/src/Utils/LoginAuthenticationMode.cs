/*
 * Login modes with fixed values; Local is 0, the default.
 */
namespace FacilityManager.Utils
{
	public enum LoginAuthenticationMode
	{
		Local = 0,
		yAuth = 1,
        Voyager = 2,
	}
}
