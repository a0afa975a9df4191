/*
 * Adds a component code and a type string to the partial component model.
 */
using System;
using Xamarin.Forms;

namespace GEOS.Models.TSM
{
    public partial class TSM_Component
    {
        public string ComponentCode { get; set; }
        public string Type { get; set; }
    }
}
