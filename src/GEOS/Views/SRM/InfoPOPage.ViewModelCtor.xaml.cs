/*
 * Creates one InfoPOViewModel per page instance, binds the page to it, and forwards each
 * appearance of the page to it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GEOS.ViewModels.SRM;

namespace GEOS.Views.SRM
{
    public partial class InfoPOPage : ContentPage
    {
        private InfoPOViewModel _vm;
        public InfoPOPage()
        {
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against this view model as they are created.
            BindingContext = _vm = new InfoPOViewModel();
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _vm.OnAppearing();
        }
    }
}
