/*
 * Lets the appointment popup be created without arguments, loading only its XAML layout.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToWatchAppointment : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// No BindingContext is set here, so any XAML bindings show nothing until a caller assigns
        /// one.
        /// </summary>
        public PopUpToWatchAppointment()
        {
            InitializeComponent();
        }
    }
}
