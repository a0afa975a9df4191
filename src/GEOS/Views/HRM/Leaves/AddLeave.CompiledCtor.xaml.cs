/*
 * Supplies the parameterless constructor for a Xamarin.Forms page whose XAML is compiled at build
 * time.
 */
using System.Xml.Serialization;
using GEOS.Classes;
using GEOS.DependencyServices;
using GEOS.Localization;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.ViewModels.HRM;
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLeave : ContentPage
    {
        public AddLeave()
        {
            // Builds the page from its XAML; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
