/*
 * A vendor name paired with a DateTime.
 */
using System;

namespace GEOS.Models.HRM
{
    public class SuggestionVendor
    {
        public String Name { get; set; }
        public DateTime Date { get; set; }
    }
}
