/*
 * Login screen page that binds to a view model created in its constructor, passes its appearing
 * event on to that model, and swaps the back button's default action for a yes/no dialog that can
 * close the app.
 */
using Acr.UserDialogs;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private LoginViewModel _vm;
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = _vm = new LoginViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // The dialog is queued on the main thread and not awaited, so the method returns at
            // once.
            Device.BeginInvokeOnMainThread(
                () => UserDialogs.Instance.Confirm(
                    new ConfirmConfig
                    {
                        Message = AppResources.QuitApplication,
                        OkText = AppResources.Yes,
                        CancelText = AppResources.No,
                        Title = AppResources.Exit,
                        OnAction = confirmed =>
                        {
                            if (confirmed)
                            {
                                // With no registered platform implementation, the null-conditional
                                // call makes confirming do nothing.
                                DependencyService.Get<ICloseApplication>()?.closeApplication();
                            }
                        }
                    }));
            // True marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
