/*
 * Reports the device's manufacturer, model, platform and platform version as strings.
 */
namespace FacilityManager.Interfaces
{
    public interface IDeviceInfo
    {
        string GetDeviceManufacturer();
        string GetDeviceModel();
        string GetDevicePlatform();
        string GetDevicePlatformVersion();
    }
}
