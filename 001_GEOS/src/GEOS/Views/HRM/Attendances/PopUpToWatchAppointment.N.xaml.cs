using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using NORBEMEX.Models.HRM.Attendances;
using NORBEMEX.ViewModels.HRM.Attendances;
using NORBEMEX.Models.HRM.Leaves;
using NORBEMEX.Models;

namespace NORBEMEX.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\HRM\\Attendances\\PopUpToWatchAppointment.xaml")]
    public partial class PopUpToWatchAppointment : PopupPage
    {
        private PopUpToWatchAppointmentVM _vm;

        /// <summary>
        /// Popup for one calendar day: the caller passes the title and the day's appointments,
        /// attendances, leaves and holidays, and the view model binds them for display.
        /// </summary>
        public PopUpToWatchAppointment(string dateTitle, List<CalendarAppointment> appointmentsList, 
            List<AttendanceToDisplay> attendances, List<LeaveToDisplay> leaves, List<Holiday> holidays)
        {
            InitializeComponent();
            // InitializeComponent must run first so the XAML bindings exist before the context is
            // set.
            BindingContext = _vm = new PopUpToWatchAppointmentVM(dateTitle, appointmentsList, attendances, leaves, holidays);
        }

        private void CloseButton_Tapped(object sender, EventArgs e)
        {
            // Removes the topmost popup from the Rg.Plugins.Popup stack; the returned task is not
            // awaited.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
