/*
 * Envelope that returns full purchase-order details as a list of OrderALLInfo alongside success,
 * company, terms and an Error.
 */
using GEOS.Models.TSM.Orders;
using System.Collections.Generic;

namespace GEOS.Models.SRM
{
    public class InfoPOModel
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        public List<OrderALLInfo> Orders { get; set; }
    }
}
