using Acr.UserDialogs;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompaniesPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so OnAppearing can reach the view model after it has become the
        /// BindingContext; the XAML bindings and the tab RelativeSource commands resolve against
        /// this same instance.
        /// </summary>
        private readonly CompaniesPageViewModel _viewModel;

        // Load page
        public CompaniesPage()
        {
            // Default Method
            InitializeComponent();
            // Created before any appearance, so OnAppearing never sees a null view model.
            BindingContext = _viewModel = new CompaniesPageViewModel();
        }

        #region iOS Back Button

        // iOS Back Button popup for confirmation
        protected override bool OnBackButtonPressed()
        {
            // Default method
            base.OnBackButtonPressed();

            // Get current main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                // Create confirmation alert for Cancel Saving
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.QuitApplication,
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    Title = AppResources.Exit,
                    OnAction = confirmed =>
                    {
                        // IS confirmed, close app
                        if (confirmed) DependencyService.Get<ICloseApplication>()?.closeApplication();
                        else
                        {
                            // is NOT confirmed, do Nothing
                        }
                    }
                });
            });

            //Always return true to avoid default closing app behaviour
            return true;
        }

        #endregion

        /// <summary>
        /// Runs each time the page is shown, not only once, so the view model's OnAppearing must
        /// tolerate repeated calls.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Called after the base so the page's own appearing handling has already run.
            _viewModel.OnAppearing();
        }
    }
}
