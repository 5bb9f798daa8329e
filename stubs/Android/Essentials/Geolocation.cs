// Stand-in for Xamarin.Essentials' Android implementation: the location. The device has no location
// provider, so a request with the permission granted finds no fix and gives null, as a phone without one does.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class PermissionException : System.UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (new Permissions.LocationWhenInUse().CheckStatus() != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: " + PermissionStatus.Denied);
            return Task.FromResult<Location>(null);
        }
    }
}
