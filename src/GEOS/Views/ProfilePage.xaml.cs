/*
 * Profile screen code-behind that binds a view model made at construction and forwards each
 * appearing event to it. It turns the back button into a quit confirmation that closes the app
 * through a platform-registered service.
 */
using Xamarin.Forms;
using GEOS.ViewModels;
using Acr.UserDialogs;
using GEOS.Services;

namespace GEOS.Views
{
    public partial class ProfilePage : ContentPage
    {
        ProfilePageViewModel _viewModel;

        public ProfilePage()
        {
            InitializeComponent();
            
            // The field keeps a typed reference to the same instance, so OnAppearing can call it
            // without casting BindingContext.
            BindingContext = _viewModel = new ProfilePageViewModel();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            Device.BeginInvokeOnMainThread(() => {
            UserDialogs.Instance.Confirm(
                new ConfirmConfig()
                {
                    Message = GEOS.Resources.AppResources.QuitApplication,
                    OkText = GEOS.Resources.AppResources.Yes,
                    CancelText = GEOS.Resources.AppResources.No,
                    Title = GEOS.Resources.AppResources.Exit,
                    
                    OnAction = (confirmed) =>
                    {
                        if (confirmed)
                        {
                            var closer = DependencyService.Get<ICloseApplication>();
                            // If no implementation is registered, Get yields null and the
                            // null-conditional call skips closing.
                            closer?.closeApplication();
                        }
                    }
                });
            });

            // Returning true consumes the back press, so the page stays put while the dialog waits
            // for an answer.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
