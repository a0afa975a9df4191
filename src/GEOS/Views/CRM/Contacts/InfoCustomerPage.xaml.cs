/*
 * Code-behind for a Xamarin.Forms page whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoCustomerPage : ContentPage
    {
        public InfoCustomerPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
