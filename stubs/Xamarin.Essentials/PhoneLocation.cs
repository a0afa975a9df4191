// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// the phone's location setting, kept in data/location.json (PhoneFolders.LocationFile), which the
// phone stand-in and the tests write with Save (or by hand). Enabled false means the user has
// switched location off (Geolocation throws FeatureNotEnabledException); with no position the
// phone has no fix (Geolocation gives null). Places are the addresses this phone's geocoder knows,
// each at its position. With no file, location is on and there is no fix.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public class PhoneLocation
    {
        [JsonProperty("Enabled")]
        public bool Enabled { get; set; } = true;

        [JsonProperty("Latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("Longitude")]
        public double? Longitude { get; set; }

        [JsonProperty("Accuracy")]
        public double? Accuracy { get; set; }

        [JsonProperty("IsFromMockProvider")]
        public bool IsFromMockProvider { get; set; }

        [JsonProperty("Places")]
        public List<PhonePlace> Places { get; set; } = new List<PhonePlace>();

        /// <summary>The setting saved in the phone's data folder, or the default one (on, no fix, no places).</summary>
        public static PhoneLocation Load()
        {
            var path = PhoneFolders.LocationFile;
            if (!File.Exists(path))
            {
                return new PhoneLocation();
            }

            return JsonConvert.DeserializeObject<PhoneLocation>(File.ReadAllText(path)) ?? new PhoneLocation();
        }

        public void Save() => File.WriteAllText(PhoneFolders.LocationFile, JsonConvert.SerializeObject(this, Formatting.Indented));
    }

    /// <summary>An address the phone's geocoder knows, at its position.</summary>
    public class PhonePlace
    {
        [JsonProperty("Latitude")]
        public double Latitude { get; set; }

        [JsonProperty("Longitude")]
        public double Longitude { get; set; }

        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }

        [JsonProperty("CountryName")]
        public string CountryName { get; set; }

        [JsonProperty("AdminArea")]
        public string AdminArea { get; set; }

        [JsonProperty("SubAdminArea")]
        public string SubAdminArea { get; set; }

        [JsonProperty("Locality")]
        public string Locality { get; set; }

        [JsonProperty("PostalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("Thoroughfare")]
        public string Thoroughfare { get; set; }

        [JsonProperty("SubThoroughfare")]
        public string SubThoroughfare { get; set; }

        internal Location Location => new Location(Latitude, Longitude);

        internal Placemark ToPlacemark(Location at) => new Placemark
        {
            Location = at,
            CountryCode = CountryCode,
            CountryName = CountryName,
            AdminArea = AdminArea,
            SubAdminArea = SubAdminArea,
            Locality = Locality,
            PostalCode = PostalCode,
            Thoroughfare = Thoroughfare,
            SubThoroughfare = SubThoroughfare
        };
    }
}
