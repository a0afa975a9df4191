using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToWatchAppointment : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopUpToWatchAppointment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pops the top page of the Navigation stack, not the PopupNavigation stack, where
        /// Rg.Plugins.Popup tracks pop-ups.
        /// </summary>
        void  CloseButton_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
