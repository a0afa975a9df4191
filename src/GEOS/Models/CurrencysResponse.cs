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

    public class Currency
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Symbol { get; set; }
    }

    /// <summary>
    /// A currency as a picker shows it; Image is the name of its flag picture ("flag_" + Code).
    /// </summary>
    public class CurrencyItem
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Symbol { get; set; }
        public string Image { get; set; }
    }
}
