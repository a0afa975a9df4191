/*
 * Backs a popup that shows one day's calendar detail: a title, the total time from the day's
 * appointments, a colour for the expected time, and lists of attendances, leaves and holidays. The
 * constructor computes the total and the colour at once and wraps the attendances and leaves as
 * given. It queues LoadHolidaysToDisplay on the main thread, which fills HolidaysList later with
 * localized holiday types.
 */
using GEOS.Models;
using GEOS.Models.HRM.Attendances;
using GEOS.Services;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using GEOS.Models.HRM.Leaves;
using GEOS.ViewModels.Common;

namespace GEOS.ViewModels.HRM.Attendances {
    public class PopUpToWatchAppointmentVM : BaseViewModel {

        #region Binding ----------
        public string TotalString { get; set; }
        public Color ExpectedTimeColor { get; set; }
        public ObservableCollection<AttendanceToDisplay> AttendancesList { get; set; }
        public ObservableCollection<LeaveToDisplay> LeavesList { get; set; }

        private ObservableCollection<Holiday> _holidaysList;
        public ObservableCollection<Holiday> HolidaysList {
            get { return _holidaysList; }
            set { SetProperty(ref _holidaysList, value); }
        }
        #endregion

        private readonly APIServices api;
        private EnumeratedResponse HolidayTypes;
        public PopUpToWatchAppointmentVM(string dateTitle, List<CalendarAppointment> appointmentsList, List<AttendanceToDisplay> attendances, List<LeaveToDisplay> leaves, List<Holiday> holidays) {

            api = new APIServices();

            Title = dateTitle;
            TotalString = CalculateTotalTime_toString(appointmentsList);

            // The first appointment with LabelId 0 or 1 decides the colour: 0 gives red, 1 gives
            // green. When neither label is present, a fixed hex colour is used.
            CalendarAppointment appointment = appointmentsList.FirstOrDefault(a => a.LabelId == 0 || a.LabelId == 1);

            if (appointment != null) {
                if (appointment.LabelId == 0) {
                    ExpectedTimeColor = Color.Red;
                } else {
                    ExpectedTimeColor = Color.Green;
                }
            } else {
                ExpectedTimeColor = Color.FromHex("#00509F");
            }

            if (holidays != null) {
                // The empty collection exists before loading starts, so LoadHolidaysToDisplay adds
                // to the instance already exposed. The constructor cannot await, so loading is
                // queued on the main thread.
                HolidaysList = new ObservableCollection<Holiday>();
                Device.BeginInvokeOnMainThread(async () => { await LoadHolidaysToDisplay(holidays); });
            }
            // A null list leaves its property null rather than an empty collection.
            if (attendances != null) AttendancesList = new ObservableCollection<AttendanceToDisplay>(attendances);
            if (leaves != null) LeavesList = new ObservableCollection<LeaveToDisplay>(leaves);
        }

        private async Task LoadHolidaysToDisplay(List<Holiday> holidays) {
            try {
                // Enumeration id 28 supplies the holiday types. If it returns nothing,
                // HolidaysList stays empty.
                HolidayTypes = await api.GetEnumerated(28);
                if (HolidayTypes != null && HolidayTypes.Enumerated.Count > 0) {
                    Get2LettersISO();
                    foreach (Holiday holiday in holidays) {
                        // A holiday whose type Id is not found gets a null HolidayType. Dates are
                        // reformatted to the device's short date, and times get an "h" suffix.
                        Value hType = HolidayTypes.Enumerated[0].Values.FirstOrDefault(t => t.Id == holiday.Type.Id);
                        HolidaysList.Add(new Holiday() {
                            Name = holiday.Name,
                            StartDate = DateTime.ParseExact(holiday.StartDate, "yyyy-MM-dd", null).ToShortDateString(),
                            StartTime = holiday.StartTime + "h",
                            EndDate = DateTime.ParseExact(holiday.EndDate, "yyyy-MM-dd", null).ToShortDateString(),
                            EndTime = holiday.EndTime + "h",
                            HolidayType = hType == null ? null : new EnumeratedItem() { Id = hType.Id, Namel18N = hType.NameI18N[TwoLetterISO], ImagePath = hType.HtmlColor }
                        });
                    }
                }
            } catch (Exception ex) {
                // Any failure, including a badly formatted date, shows the no-connection popup;
                // holidays already added stay listed.
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        private string CalculateTotalTime_toString(List<CalendarAppointment> appointmentsList) {
            TimeSpan total = TimeSpan.Zero;
            foreach (CalendarAppointment appointment in appointmentsList) {
                // Each Subject is parsed as a TimeSpan in "g" format, skipping LabelId 20, empty
                // subjects and "1d". Example: subjects "8:30:00" and "1:15:00" total 9:45, which
                // is passed to TimeSpanToString.
                if (appointment.LabelId != 20 && !string.IsNullOrEmpty(appointment.Subject) && !appointment.Subject.Equals("1d")) {
                    total += TimeSpan.ParseExact(appointment.Subject, "g", null);
                }
            }
            if (total > TimeSpan.Zero) {
                return TimeSpanToString(total);
            } else {
                // A zero total, including one from an empty list, is shown as "1d".
                return "1d";
            }
        }

        private void Get2LettersISO() {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            if (HolidayTypes != null) {
                // Only the first holiday type's translations are checked. If the language is
                // missing there, "en" is used for every type.
                if (!HolidayTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO)) {
                    TwoLetterISO = "en";
                }
            }
        }
    }
}
