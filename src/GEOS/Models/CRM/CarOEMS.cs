using System.Collections.Generic;

namespace GEOS.Models.CRM
{
    /// <summary>
    /// Server envelope for the car OEM list; read Caroems only when success is true.
    /// </summary>
    public class CarOEMSResponse
    {
        public bool success { get; set; }
        public Error error { get; set; }
        public List<CarOEMS> Caroems { get; set; }
    }

    /// <summary>
    /// One car maker with the address of its logo.
    /// </summary>
    public class CarOEMS
    {
        public string Name { get; set; }
        public string LogoUrl { get; set; }
    }
}
