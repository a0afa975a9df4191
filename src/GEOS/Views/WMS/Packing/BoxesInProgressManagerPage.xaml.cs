/*
 * Xamarin.Forms page with no logic beyond loading its build-time-compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Packing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxesInProgressManagerPage : ContentPage
    {
        public BoxesInProgressManagerPage()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
