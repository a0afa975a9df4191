/*
 * Hosts the structures catalogue screen by creating its view model as the binding context and
 * passing appearance and search-text events on to it.
 */
using System;
using GEOS.ViewModels.PCM.Structures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.Structures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StructuresCataloguePage : ContentPage
    {
        StructuresCatalogueViewModel _vm;

        public StructuresCataloguePage()
        {
            InitializeComponent();
            // The same instance backs the bindings and receives the forwarded events, so both
            // share one state.
            BindingContext = _vm = new StructuresCatalogueViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance of the page, not only after construction.
            _vm.OnAppearing();
        }

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }
    }
}
