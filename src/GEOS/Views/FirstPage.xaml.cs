/*
 * Page that binds to its own view model and intercepts the back button to ask the user whether to
 * quit. A confirmed answer closes the app through a platform service looked up with
 * DependencyService.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstPage : ContentPage
    {
        FirstPageViewModel _viewModel;
        public FirstPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new FirstPageViewModel();
        }        

        protected override bool OnBackButtonPressed()
        {
            // The base result is ignored, and the page's response comes from the return value
            // below.
            base.OnBackButtonPressed();

            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.QuitApplication,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Exit,
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            // If no platform registers this service, the null-conditional call
                            // means nothing happens.
                            DependencyService.Get<Services.ICloseApplication>()?.closeApplication();
                        }
                    }
                });
            });

            // Returning true marks the press as handled, so the page stays while the dialog is
            // open.
            return true;
        }
    }
}
