/*
 * Carries the connector manufacturers reply: a success flag, the manufacturers as id and name
 * pairs, and an error object for a failed request.
 */
using System.Collections.Generic;

namespace GEOS.Models.CCM
{
    /// <summary>
    /// Server envelope for the connector manufacturers (Common/Connectors/Manufacturers).
    /// </summary>
    public class ManufacturersResponse
    {
        public bool success { get; set; }
        public List<ManufacturersClass> Manufacturers { get; set; }
        public Error error { get; set; }
    }

    public class ManufacturersClass
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
