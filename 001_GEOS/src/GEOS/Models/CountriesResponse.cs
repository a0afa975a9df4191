using System.Collections.Generic;

namespace GEOS.Models
{
    /// <summary>
    /// Countries reply; same layout as GenericResponse plus the list.
    /// </summary>
    public class CountriesResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        public List<Countri> Countries { get; set; }
    }
}
