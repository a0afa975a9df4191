using System.Collections.Generic;
using GEOS.Views.CCM.Drawer_Views;

namespace GEOS.Models.CCM
{
    /// <summary>
    /// What the connector properties view shows, taken from the selected connector with names
    /// already translated.
    /// </summary>
    public class Connector_Properties
    {
        public List<ImagesToCarousel> CommercialImages { get; set; }
        public string Reference { get; set; }
        public string Family { get; set; }
        public string SubFamily { get; set; }
        public ColorClass Color { get; set; }
        public int Cavities { get; set; }
        public EnumeratedItem Gender { get; set; }
        public bool Sealed { get; set; }
        public string Remarks { get; set; }
        public Partner Partner { get; set; }
        public bool IsCanceled { get; set; }
    }
}
