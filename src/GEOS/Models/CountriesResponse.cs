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

    /// <summary>
    /// A country; Code is its ISO code and Image the name of its flag picture ("flag_" + Code),
    /// filled on the device.
    /// </summary>
    public class Countri
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Region { get; set; }
        public Continent Continent { get; set; }
        public string Image { get; set; }
    }
}
