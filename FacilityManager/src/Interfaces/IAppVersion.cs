/*
 * Reports the app's version string and its build string.
 */
namespace FacilityManager.Interfaces
{
    public interface IAppVersion
    {
        string GetAppVersion();
        string GetAppBuild();
    }
}
