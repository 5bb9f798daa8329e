/*
 * Switches the screen orientation mode: landscape, sensor landscape, portrait or full user.
 */
namespace FacilityManager.Interfaces
{
    public interface IDeviceOrientation
    {
        void SetLandscape();
        void SetFullUser();
        void SetPortrait();
		void SetSensorLandscape();
	}
}
