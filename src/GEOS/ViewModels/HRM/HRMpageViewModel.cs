/*
 * Backs the HRM landing page, holding uppercase section labels, a TemporaryVisibles flag and
 * navigation commands. Shell passes the user's permissions as a JSON query string, and the
 * Permissions_String setter turns it into UserPermissions. OnAppearing refreshes the impersonation
 * label, loads IDEmployee and then sets TemporaryVisibles, so the permission list should arrive
 * before the page appears. Each command is built lazily once and navigates to a fixed Shell route
 * unless the base status is Busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GEOS.Models;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Lang = GEOS.Resources.AppResources;

namespace GEOS.ViewModels.HRM
{
    /// <summary>
    /// Shell fills Permissions_String from the query parameter of the same name when navigating
    /// here.
    /// </summary>
    [QueryProperty(nameof(Permissions_String), nameof(Permissions_String))]
    public class HRMpageViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until a non-null Permissions_String arrives; OnAppearing treats null as having no
        /// permissions.
        /// </summary>
        private List<ModulePermission> UserPermissions;
        /// <summary>
        /// Write-only. The JSON goes through ReplaceSpecialCharactersToDeserialize before it is
        /// deserialized, and a null value keeps the previous list.
        /// </summary>
        public string Permissions_String
        {
            set
            {
                if (value != null)
                {
                    UserPermissions = JsonConvert.DeserializeObject<List<ModulePermission>>(ReplaceSpecialCharactersToDeserialize(value));
                }
            }
        }

        /// <summary>
        /// Employee ids checked against IDEmployee in OnAppearing; a match sets TemporaryVisibles
        /// without reading secure storage.
        /// </summary>
        private static readonly List<int> PermissionHideContent = new List<int>()
        {
            2549, 1252, 2195, 1253, 1251, 3712, 3785, 264, 1474, 1821, 1574,
        };

        private static readonly List<int> MorrocoPermissionToHideContent = new List<int>()
        {
            732,
            647
        };

        private bool _temporaryVisibles;
        private Command expenseManager;
        private Command goReportManager;
        private Command goAttendancesManager;
        private Command goLeavesManager;
        private Command goLeavesSummary;

        /// <summary>
        /// The labels are read and uppercased once, at construction.
        /// </summary>
        public HRMpageViewModel()
        {
            TravelText = Lang.Travel.ToUpper();
            AttendanceText = Lang.Attendance.ToUpper();
            LeavesText = Lang.Leaves.ToUpper();
        }

        public async void OnAppearing()
        {
            // Impersonation state comes from Preferences. ImpersonateUser is only updated while
            // impersonating, so otherwise it keeps any earlier text.
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = Lang.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // IDEmployee must be loaded before the id list check below.
            await GetIDEmployee();

            // Either the employee id is listed or any permission has Id 120. Either match skips
            // the secure storage lookups.
            if(PermissionHideContent.Contains(IDEmployee) || (UserPermissions != null && UserPermissions.Any(p => p.Id == 120)))
            {
                TemporaryVisibles = true;
            }
            else
            {
                // A missing key yields null or empty, which makes its condition false. Example:
                // plant location null, job code "SPR1" and region "NAFTA" give true through
                // condition2 and condition3.
                var plantLocation = await SecureStorage.GetAsync("UserPlantLocation");
                var jobCode = await SecureStorage.GetAsync("JobCode");
                var region = await SecureStorage.GetAsync("UserRegion");
                var country = await SecureStorage.GetAsync("UserCountry");

                bool condition1 = !string.IsNullOrEmpty(plantLocation) && plantLocation.Equals("EBTR");
                bool condition2 = !string.IsNullOrEmpty(jobCode) && (jobCode.Contains("SPR") || jobCode.Contains("SPL"));
                bool condition3 = !string.IsNullOrEmpty(region) && region.Equals("NAFTA");
                bool condition4 = !string.IsNullOrEmpty(country) && country.Equals("MOROCCO");
                // && binds tighter than ||, so this means EBTR plant OR (SPR/SPL job code AND
                // (NAFTA region OR Morocco)). TemporaryVisibles is set to false when this does
                // not hold.
                if (condition1 || condition2 && (condition3 || condition4))
                {
                    TemporaryVisibles = true;
                }
                else
                {
                    TemporaryVisibles = false;
                }
            }

        }


        private async void PerformGoReportManager()
        {
            // A Busy status blocks navigation. The same guard is repeated in every Go
            // command.
            if (GetBusyStatus() == BusyStatus.Busy) {
                return;
            }
            await Shell.Current.GoToAsync("ReportsManager");
        }

        private async void PerformGoExpenseManager()
        {
            if (GetBusyStatus() == BusyStatus.Busy) {
                return;
            }
            await Shell.Current.GoToAsync("ExpenseManager");
        }

        private async void PerformGoAttendancesManager()
        {
            if (GetBusyStatus() == BusyStatus.Busy) {
                return;
            }
            await Shell.Current.GoToAsync("AttendancesManager");
        }

        private async void PerformGoLeavesManager()
        {
            if(GetBusyStatus() == BusyStatus.Busy) {
                return;
            }
            await Shell.Current.GoToAsync("LeavesManager");
        }

        private async void PerformGoLeavesSummary()
        {
            if(GetBusyStatus() == BusyStatus.Busy) {
                return;
            }
            await Shell.Current.GoToAsync("LeavesSummaryPage");
        }

        /// <summary>
        /// Reassigned on every OnAppearing, so it follows the latest employee id, permissions and
        /// stored location values.
        /// </summary>
        public bool TemporaryVisibles
        {
            get { return _temporaryVisibles; }
            set { SetProperty(ref _temporaryVisibles, value); }
        }

        /// <summary>
        /// Each command is created on first read and cached in its field, so bindings get the same
        /// instance.
        /// </summary>
        public ICommand GoExpenseManager => expenseManager ?? (expenseManager = new Command(PerformGoExpenseManager));
        public ICommand GoReportManager => goReportManager ?? (goReportManager = new Command(PerformGoReportManager));

        private string _travelText;
        public string TravelText
        {
            get { return _travelText; }
            set { SetProperty(ref _travelText, value); }
        }

        private string _attendanceText;
        public string AttendanceText
        {
            get { return _attendanceText; }
            set { SetProperty(ref _attendanceText, value); }
        }

        public ICommand GoAttendancesManager => goAttendancesManager ?? (goAttendancesManager = new Command(PerformGoAttendancesManager));

        private string _leavesText;
        public string LeavesText
        {
            get { return _leavesText; }
            set { SetProperty(ref _leavesText, value); }
        }

        public ICommand GoLeavesManager => goLeavesManager ?? (goLeavesManager = new Command(PerformGoLeavesManager));
        public ICommand GoLeavesSummary => goLeavesSummary ?? (goLeavesSummary = new Command(PerformGoLeavesSummary));
    }
}
