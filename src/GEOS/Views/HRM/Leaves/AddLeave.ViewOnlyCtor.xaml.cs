/*
 * Gives the AddLeave page a parameterless constructor that only builds its XAML layout, assigning
 * no binding context.
 */
using GEOS.Services;
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLeave : ContentPage
    {
        public AddLeave()
        {
            // Builds the compiled XAML tree, so named elements are null before this call returns.
            InitializeComponent();
        }
    }
}
