/*
 * Page code-behind that creates one view model as its binding context and forwards appearing and
 * search-text events to it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.PCM.Components;

namespace GEOS.Views.PCM.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComponentsCataloguePage : ContentPage
    {
        ComponentsCatalogueViewModel _vm;
        public ComponentsCataloguePage()
        {
            InitializeComponent();
            // Kept in _vm so the handlers below call the same instance the XAML bindings use.
            this.BindingContext = _vm = new ComponentsCatalogueViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            _vm.SearchBar_TextChanged(sender, e);
        }
    }
}
