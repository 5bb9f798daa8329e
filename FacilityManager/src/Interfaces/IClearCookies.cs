/*
 * Clears all cookies the platform has stored.
 */
namespace FacilityManager.Interfaces
{
	public interface IClearCookies
	{
		void ClearAllCookies();
	}
}
