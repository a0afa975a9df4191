// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// Launcher, Browser, PhoneDialer and the maps. This phone opens no other app: each prints what it
// would open ("[launcher] <uri>", "[browser] <uri>", "[dialer] <number>", "[maps] <place>") and
// keeps the line in PhoneLog.Opened.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            PhoneLog.Open("launcher", uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        /// <summary>The address must be an absolute URI, as a browser needs; otherwise UriFormatException.</summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            return OpenAsync(new Uri(uri, UriKind.Absolute), launchMode);
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            PhoneLog.Open("browser", uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }

            PhoneLog.Open("dialer", number);
        }
    }

    public static class PlacemarkExtensions
    {
        /// <summary>Opens the maps at the placemark's address (street, postal code, town, region, country).</summary>
        public static Task OpenMapsAsync(this Placemark placemark)
        {
            if (placemark == null)
            {
                throw new ArgumentNullException(nameof(placemark));
            }

            var parts = new[]
            {
                placemark.Thoroughfare,
                placemark.SubThoroughfare,
                placemark.PostalCode,
                placemark.Locality,
                placemark.AdminArea,
                placemark.CountryName
            };
            PhoneLog.Open("maps", string.Join(", ", parts.Where(part => !string.IsNullOrWhiteSpace(part))));
            return Task.CompletedTask;
        }
    }
}
