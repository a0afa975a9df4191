/*
 * Shows a popup whose bindings come from a view model built from the given message, icon and
 * exception; its button closes it with an animated pop.
 */
using GEOS.ViewModels.Common;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpNoConnection : Rg.Plugins.Popup.Pages.PopupPage
    {
        PopUpNoConnectioViewModel _vm;
        public PopUpNoConnection(string messageReceived, string icon, Exception exception)
        {
            InitializeComponent();
            // The view model is stored in _vm and set as the binding context.
            BindingContext = _vm = new PopUpNoConnectioViewModel(messageReceived, icon, exception);
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // This pops whichever popup is on top of the popup stack, and the returned task is not
            // awaited.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}
