/*
 * Builds the expense search page: the constructor loads the compiled XAML, binds a new
 * SearchExpensesViewModel and, on iOS only, colors the shell status bar from the stored theme
 * setting.
 */
using GEOS.Helpers.Services;
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchExpensesPage : ContentPage
    {
        public SearchExpensesPage()
        {
            InitializeComponent();
            BindingContext = new SearchExpensesViewModel();
            // An AppTheme of 1 picks the dark background color; any other value picks the light
            // one.
            if (Device.RuntimePlatform == Device.iOS)
                if (Helpers.Settings.AppTheme == 1)
                    Shell.SetStatusBarColor(this, GEOSConstant.DarkBackgroundColor);
                else
                    Shell.SetStatusBarColor(this, GEOSConstant.LightBackgroundColor);
        }
    }
}
