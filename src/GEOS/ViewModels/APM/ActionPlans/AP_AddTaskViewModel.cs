/*
 * Backs the add-task page. It holds a due date that starts at the current moment, a short-date
 * format from the current culture, and a lazily created send command. OnAppearing refreshes the
 * impersonation banner from stored preferences.
 */
namespace GEOS.ViewModels.APM.ActionPlans
{
    using GEOS.ViewModels.Common;
    using System;
    using Acr.UserDialogs;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using GEOS.Resources;
    using Xamarin.Forms;
    using Rg.Plugins.Popup.Services;
    using GEOS.Views;
    using GEOS.Models;
    using Microsoft.AppCenter.Crashes;
    using System.Net.Http;
    using Newtonsoft.Json;
    using System.Globalization;

    public class AP_AddTaskViewModel : BaseViewModel
    {
        private Command sendButton;

        public AP_AddTaskViewModel()
        {
            // Captured once at construction, e.g. "dd/MM/yyyy" under es-ES, and not updated if the
            // culture changes afterwards.
            this.FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            // Includes the time of day, not just the date.
            this.DueDate = DateTime.Now;
        }

        public void OnAppearing()
        {
            this.IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (this.IsImpersonate)
            {
                this.ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", string.Empty);
            }
        }

        private void PerformSendButton()
        {

        }

        #region ATTRIBUTES

        private DateTime _dueDate;

        public string FormatDate { get; set; }

        public DateTime DueDate
        {
            get
            {
                return _dueDate;
            }
            set
            {
                SetProperty(ref _dueDate, value);
            }
        }

        #endregion

        #region COMMANDS
        /// <summary>
        /// Created on first read and cached, so repeated bindings share one Command.
        /// </summary>
        public ICommand SendButton
        {
            get
            {
                if (this.sendButton == null)
                {
                    this.sendButton = new Command(this.PerformSendButton);
                }

                return this.sendButton;
            }
        }


        #endregion

}
}
