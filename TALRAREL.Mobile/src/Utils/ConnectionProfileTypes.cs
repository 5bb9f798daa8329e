/*
 * Values for talrarelConfigurations.ConnectionProfileType.
 */
namespace TALRAREL.Mobile.Utils
{
    public enum ConnectionProfileTypes
    {
        Voyager,
        VoyagerPlus,
        Both
    }
}
