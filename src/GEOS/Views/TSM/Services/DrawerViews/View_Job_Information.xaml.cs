/*
 * Builds the job information drawer panel, shows its two dates in the device's short date pattern
 * and binds it to the supplied drawer view model.
 */
using GEOS.ViewModels.TSM.Services;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Services.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Job_Information : ContentView
    {
        public View_Job_Information(ServicesDrawerViewModel _vm)
        {
            // This must run before the format settings, because it creates dueDate and endDate
            // from the XAML.
            InitializeComponent();

            // Set date edit's display format for device specific culture and language.
            dueDate.DisplayFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            endDate.DisplayFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            BindingContext = _vm;
        }
    }
}
