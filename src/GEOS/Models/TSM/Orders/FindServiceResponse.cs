/*
 * Envelope returning a list of TS_FindService records with success, company, terms and an Error.
 */
using System.Collections.Generic;

namespace GEOS.Models.TSM.Orders
{
    public class FindServiceResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        public List<TS_FindService> Services { get; set; }
    }
}
