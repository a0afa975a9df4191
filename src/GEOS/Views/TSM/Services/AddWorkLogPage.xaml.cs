/*
 * A Xamarin.Forms page that creates its own view model as binding context and hands each
 * appearance to it.
 */
using System;

using GEOS.ViewModels.TSM.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddWorkLogPage : ContentPage
    {
        AddWorkLogViewModel _vm;

        public AddWorkLogPage()
        {
            InitializeComponent();
            // The instance is also kept in _vm so OnAppearing can await it without casting
            // BindingContext.
            BindingContext = _vm = new AddWorkLogViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The base call runs first, before this awaited view model work.
            await _vm.OnAppearing();
        }
    }
}
