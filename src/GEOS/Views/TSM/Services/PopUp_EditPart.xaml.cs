/*
 * Shows a popup for editing one part: the constructor wraps the given part and plant in a view
 * model that the XAML binds to, and the close tap removes the top popup with animation.
 */
using FFImageLoading;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Models.TSM.Orders;
using GEOS.ViewModels.TSM.Services;

namespace GEOS.Views.TSM.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUp_EditPart : PopupPage
    {
        PopUp_EditPart_ViewModel _vm;
        public PopUp_EditPart(Parts_FindService part,string plant)
        {
            InitializeComponent();
            BindingContext = _vm = new PopUp_EditPart_ViewModel(part,plant);
        }
        void ClosePop_Tapped(object sender, System.EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the closing
            // animation finishes.
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
