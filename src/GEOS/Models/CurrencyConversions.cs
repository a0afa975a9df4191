/*
 * Shape of a currency conversion response: the common success, company, terms and error fields,
 * plus a list of rates that each name a from and to currency, a date and a float rate.
 */
using System.Collections.Generic;

namespace GEOS.Models
{
    public class CurrencyConversions
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<CurrenciesRate> CurrenciesRate { get; set; }
        public Error error { get; set; }
    }

    public class CurrenciesRate
    {
        public string ConversionDate { get; set; }
        public float ConversionRate { get; set; }
        public string CurrencyFrom { get; set; }
        public string CurrencyTo { get; set; }
    }
}
