using System;
using Xamarin.Forms;

namespace GEOS.Models.TSM
{
    /// <summary>
    /// Item shown by each row of the drawings list; every display property is bound by name, so
    /// renaming one silently blanks that part of the row.
    /// </summary>
    public class TSM_Component
    {
        public string ComponentCode { get; set; }
        public string Name { get; set; }
        public string DimensionsToDisplay { get; set; }
        public string Quantity { get; set; }
        public string Type { get; set; }
        public string MaterialTranslated { get; set; }
        public TextDecorations LinkToOpenWith { get; set; }
    }
}
