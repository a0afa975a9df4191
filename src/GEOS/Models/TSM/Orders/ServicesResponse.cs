/*
 * Envelope returning a list of Service records with success, company, terms and an Error.
 */
using System.Collections.Generic;

namespace GEOS.Models.TSM.Orders
{
    public class ServicesResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<Service> Services { get; set; }
        public Error error { get; set; }
    }
}
