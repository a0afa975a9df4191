// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// Geolocation and Geocoding, answered from the phone's location setting (PhoneLocation,
// data/location.json). GetLocationAsync gives the phone's position, null with no fix, and throws
// FeatureNotEnabledException when location is switched off. The phone has no geocoder service:
// GetPlacemarksAsync gives the known place within a kilometre of the position, else a placemark
// holding only the position; GetLocationsAsync gives the positions of the known places whose street
// or town the address names (none when it names no known place).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            var setting = PhoneLocation.Load();
            if (!setting.Enabled)
            {
                throw new FeatureNotEnabledException("Location services are not enabled on the phone.");
            }

            if (setting.Latitude == null || setting.Longitude == null)
            {
                return Task.FromResult<Location>(null);
            }

            return Task.FromResult(new Location(setting.Latitude.Value, setting.Longitude.Value)
            {
                Accuracy = setting.Accuracy,
                IsFromMockProvider = setting.IsFromMockProvider
            });
        }
    }

    public static class Geocoding
    {
        const double NearbyKilometres = 1.0;

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            var nearest = PhoneLocation.Load().Places
                .Select(place => new { place, distance = place.Location.KilometresTo(location) })
                .Where(found => found.distance <= NearbyKilometres)
                .OrderBy(found => found.distance)
                .Select(found => found.place)
                .FirstOrDefault();
            var placemark = nearest?.ToPlacemark(location) ?? new Placemark { Location = location };
            return Task.FromResult<IEnumerable<Placemark>>(new[] { placemark });
        }

        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            bool Names(string part) => !string.IsNullOrWhiteSpace(part) && address.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
            var locations = PhoneLocation.Load().Places
                .Where(place => Names(place.Thoroughfare) || Names(place.Locality))
                .Select(place => place.Location)
                .ToList();
            return Task.FromResult<IEnumerable<Location>>(locations);
        }
    }
}
