/*
 * Creates its own view model, makes it the binding context, and passes each page appearance on to
 * that same instance.
 */
using GEOS.ViewModels.CRM.Contacts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoCustomerPage : ContentPage
    {
        #region Data Members Section
        InfoCustomerViewModel _vm;
        #endregion

        #region Constructors/Destructors Section
        public InfoCustomerPage()
        {
            InitializeComponent();

            // The instance is also kept in _vm so OnAppearing reaches the object the XAML bindings
            // use.
            BindingContext = _vm = new InfoCustomerViewModel();
        }
        #endregion

        #region Events Section
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // _vm is set in the constructor, so it is not null here.
            _vm.OnAppearing();
        }
        #endregion
    }
}
