/*
 * Compiles the page's XAML and binds the page to a new view model created with each page.
 */
using GEOS.ViewModels.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnfunctionalPage : ContentPage
    {
        UnfunctionalPageViewModel _vm;
        public UnfunctionalPage()
        {
            InitializeComponent();
            // Set after InitializeComponent, so bindings in the XAML resolve once its elements
            // exist.
            BindingContext = _vm = new UnfunctionalPageViewModel();
        }
    }
}
