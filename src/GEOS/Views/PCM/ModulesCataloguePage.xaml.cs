/*
 * Builds a modules catalogue page that creates its own view model, binds to it, and passes the
 * page's appearing event and search-bar text changes straight to it.
 */
using GEOS.Models.PCM;
using GEOS.ViewModels.PCM.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ModulesCataloguePage : ContentPage
    {
        private ModulesCatalogueViewModel _vm;

        public ModulesCataloguePage()
        {
            InitializeComponent();

            // Keeping the view model in a field lets the handlers below call it without casting
            // BindingContext.
            BindingContext = _vm = new ModulesCatalogueViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        /// <summary>
        /// The sender and event args are passed on unchanged.
        /// </summary>
        private void SearchBar_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }
    }
}
