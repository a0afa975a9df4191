// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// Location (a position with its accuracy in metres) and Placemark (the address at a position).
using System;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>The horizontal accuracy in metres, when known.</summary>
        public double? Accuracy { get; set; }

        public bool IsFromMockProvider { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        /// <summary>The distance to another position in kilometres (haversine, on a sphere of the Earth's mean radius).</summary>
        internal double KilometresTo(Location other)
        {
            const double earthRadius = 6371.0;
            double Radians(double degrees) => degrees * Math.PI / 180.0;
            var dLat = Radians(other.Latitude - Latitude);
            var dLon = Radians(other.Longitude - Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Radians(Latitude)) * Math.Cos(Radians(other.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * earthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }
    }

    public class Placemark
    {
        public Location Location { get; set; }

        public string CountryCode { get; set; }

        public string CountryName { get; set; }

        public string AdminArea { get; set; }

        public string SubAdminArea { get; set; }

        public string Locality { get; set; }

        public string PostalCode { get; set; }

        public string Thoroughfare { get; set; }

        public string SubThoroughfare { get; set; }
    }
}
