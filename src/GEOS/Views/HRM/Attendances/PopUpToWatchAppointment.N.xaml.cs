/*
 * Displays one day's appointments, attendances, leaves and holidays in a popup, delegating their
 * presentation to a view model and closing when tapped.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using GEOS.Models.HRM.Attendances;
using GEOS.ViewModels.HRM.Attendances;
using GEOS.Models.HRM.Leaves;
using GEOS.Models;

namespace GEOS.Views.HRM.Attendances
{
    public partial class PopUpToWatchAppointment : PopupPage
    {
        private PopUpToWatchAppointmentVM _vm;

        public PopUpToWatchAppointment(string dateTitle, List<CalendarAppointment> appointmentsList, 
            List<AttendanceToDisplay> attendances, List<LeaveToDisplay> leaves, List<Holiday> holidays)
        {
            InitializeComponent();
            // InitializeComponent must run first so the XAML elements exist before their bindings
            // resolve against this view model.
            BindingContext = _vm = new PopUpToWatchAppointmentVM(dateTitle, appointmentsList, attendances, leaves, holidays);
        }

        private void CloseButton_Tapped(object sender, EventArgs e)
        {
            // The call removes the topmost popup and is not awaited, so the handler returns before
            // the closing finishes.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
