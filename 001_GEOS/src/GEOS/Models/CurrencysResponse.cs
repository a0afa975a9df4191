using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models
{
    /// <summary>
    /// Currencies reply; same layout as GenericResponse plus the list.
    /// </summary>
    public class CurrencysResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        public List<Currency> Currencies { get; set; }
    }
}
