/*
 * Backs a scheduler calendar page that shows public holidays for a chosen set of companies.
 * Navigation passes a JSON list of company names through the JsonCompanies query property, and
 * setting it starts LoadFirstData. LoadFirstData loads the current year, fetches the holiday type
 * list, picks a language code and builds the type colours, then either shows the calendar or
 * navigates back. Once the calendar is visible, moving Start to another year loads that year once,
 * and ListYearsAlreadyLoaded tracks which years have been merged into AllHolidaysList and
 * Holidays. Tapping an appointment collects that day's holidays into HolidaysToDisplay and opens a
 * popup, which ClosePop hides.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.Scheduler;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace GEOS.ViewModels
{
    /// <summary>
    /// Maps the navigation query parameter JsonCompanies onto the property of the same name, so its
    /// setter runs when the page is navigated to.
    /// </summary>
    [QueryProperty(nameof(JsonCompanies), nameof(JsonCompanies))]
    public class CalendarPageViewModel : BaseViewModel
    {
        #region Variables

        private string _jsonCompanies;
        APIServices api;
        /// <summary>
        /// Latest GetCalendar result. LoadYear clears it before each request, so a failed request
        /// leaves null rather than an earlier year's data, and LoadFirstData checks it afterwards.
        /// </summary>
        CalendarResponse CalendarResponse;
        /// <summary>
        /// Every accepted holiday from all loaded years, with dates kept in their "yyyy-MM-dd"
        /// form; MonthView_Tap searches it by day.
        /// </summary>
        List<Holiday> AllHolidaysList;
        /// <summary>
        /// Company filter applied in LoadYear and MonthView_Tap, both of which call Contains on it,
        /// so it has to be set through JsonCompanies before either of them runs.
        /// </summary>
        public List<string> CompaniesList { get; set; }
        /// <summary>
        /// Holiday type enumeration fetched with id 28; the Values of its first Enumerated entry
        /// supply each type's id, colour and localized names.
        /// </summary>
        EnumeratedResponse HolidayTypes;
        DateTime _start;
        /// <summary>
        /// A year is added only when its response held at least one holiday, so a failed or empty
        /// year is requested again on the next visit.
        /// </summary>
        public List<int> ListYearsAlreadyLoaded;
        ObservableCollection<AppointmentItem> _holidays;
        bool _isVisible;
        bool _popVisible;
        #endregion
        #region Properties
        public string JsonCompanies
        {
            get { return _jsonCompanies; }
            set
            {
                // A null value becomes an empty string, and the URL escaping from the query string
                // is undone before deserializing.
                _jsonCompanies = Uri.UnescapeDataString(value ?? string.Empty);
                CompaniesList = JsonConvert.DeserializeObject<List<string>>(_jsonCompanies);
                // IsVisible is cleared first so that the Start assignment below does not start its
                // own LoadYear; LoadFirstData loads that year itself.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsVisible = false;
                    Start = DateTime.Now;
                    await LoadFirstData();
                });
            }
        }

        public DevExpress.XamarinForms.Scheduler.IAppointmentCustomizer StyleCustomiser { get; } = new AppointmentCustomizer();
        public DateTime Start
        {
            get { return _start; }
            set
            {
                // Year loading is enabled only after the first load has set IsVisible. The load is
                // queued without being awaited, and LoadYear skips loaded years, so paging from
                // December 2024 to January 2025 fetches 2025 once, and paging back to 2024 fetches
                // nothing.
                if (IsVisible)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await LoadYear(value.Year);
                    });
                }
                // The queued lambda captures value, so it loads the new year even though the field
                // is updated afterwards.
                SetProperty(ref _start, value);
            }
        }
        public ObservableCollection<AppointmentItem> Holidays
        {
            get { return _holidays; }
            set { SetProperty(ref _holidays, value); }
        }
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }
        public bool PopVisible
        {
            get { return _popVisible; }
            set { SetProperty(ref _popVisible, value); }
        }
        /// <summary>
        /// Created on first access to ClosePop and reused after that.
        /// </summary>
        Command closePop;
        public ICommand ClosePop
        {
            get
            {
                if (closePop == null)
                    closePop = new Command(PerformClosePop);
                return closePop;
            }
        }
        ObservableCollection<Holiday> _holidaysToDisplay;
        public ObservableCollection<Holiday> HolidaysToDisplay
        {
            get { return _holidaysToDisplay; }
            set { SetProperty(ref _holidaysToDisplay, value); }
        }

        string _titlePop;
        public string TitlePop
        {
            get { return _titlePop; }
            set { SetProperty(ref _titlePop, value); }
        }
        string _dateText;
        public string DateText
        {
            get { return _dateText; }
            set { SetProperty(ref _dateText, value); }
        }

        ObservableCollection<HolidayAppointmentType> _holidayAppointmentTypes;
        public ObservableCollection<HolidayAppointmentType> HolidayAppointmentTypes
        {
            get { return _holidayAppointmentTypes; }
            set { SetProperty(ref _holidayAppointmentTypes, value); }
        }
        #endregion

        public CalendarPageViewModel()
        {
            api = new APIServices();
            HolidayAppointmentTypes = new ObservableCollection<HolidayAppointmentType>();
            AllHolidaysList = new List<Holiday>();
            Holidays = new ObservableCollection<AppointmentItem>();
            HolidaysToDisplay = new ObservableCollection<Holiday>();
            ListYearsAlreadyLoaded = new List<int>();
            DateText = AppResources.Date + ":";
        }

        /// <summary>
        /// Errors from either call show the no-connection popup and are reported. Success is then
        /// judged only by whether CalendarResponse and HolidayTypes were filled.
        /// </summary>
        public async Task LoadFirstData()
        {
            try
            {
                await LoadYear(Start.Year);
                HolidayTypes = await api.GetEnumerated(28);
            }
            catch (Exception ex)
            {
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            // The count is taken on the unfiltered response, so a year with holidays only for
            // other companies still passes. On failure the overlay is hidden and ".." goes back
            // one page.
            if (CalendarResponse != null && CalendarResponse.Holidays.Count > 0 && HolidayTypes != null && HolidayTypes.Enumerated != null)
            {
                // TwoLetterISO has to be set before any tap, because MonthView_Tap uses it to pick
                // each type's localized name.
                Get2LettersISO();
                // Pairs each type id with the colour from its hex HtmlColor; appointments carry
                // the same id as their LabelId.
                foreach (Value type in HolidayTypes.Enumerated[0].Values)
                    HolidayAppointmentTypes.Add(new HolidayAppointmentType() { Id = (int)type.Id, Color = Color.FromHex(type.HtmlColor) });
                // From here on, a change of Start can trigger LoadYear.
                IsVisible = true;
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await Shell.Current.GoToAsync("..");
            }
        }
        public void MonthView_Tap(object sender, SchedulerGestureEventArgs e)
        {
            // The tap is ignored when GetBusyStatus returns Busy.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            // The outer finally always hides the overlay, and it opens the popup whenever entries
            // were collected, even after the inner catch has shown an error.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    try
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        await Task.Delay(50);
                        HolidaysToDisplay.Clear();
                        // Taps on cells without an appointment leave the list empty, so no popup
                        // opens.
                        if (e.AppointmentInfo != null)
                        {
                            DateTime selectedDate = e.AppointmentInfo.Appointment.Start.Date;
                            // Dates are compared in the "yyyy-MM-dd" form, on the day of the
                            // tapped appointment.
                            IEnumerable<Holiday> holidaysOnDay = AllHolidaysList.Where(c => DateTime.ParseExact(c.StartDate, "yyyy-MM-dd", null) == selectedDate);
                            if (holidaysOnDay != null)
                            {
                                foreach (Holiday holiday in holidaysOnDay)
                                {
                                    if (CompaniesList.Contains(holiday.Company))
                                    {
                                        // Holidays with the same name and type for several
                                        // companies merge into one row. For example, a holiday of
                                        // type 3 for companies A and B shows once with Company "A,
                                        // B".
                                        Holiday exists = HolidaysToDisplay.Where(h => h.Name.Equals(holiday.Name) && h.HolidayType.Id == holiday.Type.Id).FirstOrDefault();
                                        if (exists == null)
                                        {
                                            // The type supplies the localized name for
                                            // TwoLetterISO and its colour, which is stored in
                                            // ImagePath. Dates are reformatted to the current
                                            // culture's short date, and timed events get an "h"
                                            // suffix, so "09:00" becomes "09:00h".
                                            Value type = HolidayTypes.Enumerated[0].Values.Where(t => t.Id == holiday.Type.Id).FirstOrDefault();
                                            HolidaysToDisplay.Add(new Holiday
                                            {
                                                Name = holiday.Name,
                                                StartDate = DateTime.ParseExact(holiday.StartDate, "yyyy-MM-dd", null).ToShortDateString(),
                                                StartTime = holiday.StartTime + (holiday.AllDayEvent ? "" : "h"),
                                                EndDate = DateTime.ParseExact(holiday.EndDate, "yyyy-MM-dd", null).ToShortDateString(),
                                                EndTime = holiday.EndTime + (holiday.AllDayEvent ? "" : "h"),
                                                HolidayType = new EnumeratedItem() { Id = (int)type.Id, Namel18N = type.NameI18N[TwoLetterISO], ImagePath = type.HtmlColor },
                                                AllDayEvent = holiday.AllDayEvent,
                                                Company = holiday.Company,
                                                VisibleNOTAllDay = !holiday.AllDayEvent
                                            });
                                        }
                                        else
                                        {
                                            exists.Company += ", " + holiday.Company;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Major Failure, please go back and try again in a moment or contact support! 'support@company.example'", AppResources.Ok);
                        Crashes.TrackError(ex, await SendDataToAppCenter());
                    }
                }
                finally
                {
                    // Every entry falls on the tapped day, so the first entry's formatted date
                    // serves as the popup title.
                    if (HolidaysToDisplay.Count > 0)
                    {
                        TitlePop = HolidaysToDisplay[0].StartDate;
                        PopVisible = true;
                    }
                    await Task.Delay(50);
                    UserDialogs.Instance.HideLoading();
                }
            });
        }
        /// <summary>
        /// Does nothing for years already in ListYearsAlreadyLoaded. The overlay is managed here
        /// only when the calendar is visible; during the first load, LoadFirstData hides it.
        /// </summary>
        public async Task LoadYear(int year)
        {
            if (!ListYearsAlreadyLoaded.Contains(year))
            {
                if (IsVisible)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await Task.Delay(50);
                }
                try
                {
                    CalendarResponse = null;
                    CalendarResponse = await api.GetCalendar(year, null, null, null, false);
                }
                catch (Exception ex)
                {
                    PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popUpNoConnection);
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                }
                finally
                {
                    // Runs after a failure too, and the null check skips merging in that case.
                    // Start and end are parsed with "yyyy-MM-dd HH:mm", so "2024-12-25" with
                    // "00:00" becomes 25 December 2024 at midnight. Subject shows the company, and
                    // LabelId links the appointment to its type colour.
                    if (CalendarResponse != null && CalendarResponse.Holidays.Count > 0)
                    {
                        foreach (Holiday holiday in CalendarResponse.Holidays)
                        {
                            if (CompaniesList.Contains(holiday.Company))
                            {
                                AllHolidaysList.Add(holiday);
                                Holidays.Add(new AppointmentItem()
                                {
                                    Start = DateTime.ParseExact(holiday.StartDate + ' ' + holiday.StartTime, "yyyy-MM-dd HH:mm", null),
                                    End = DateTime.ParseExact(holiday.EndDate + ' ' + holiday.EndTime, "yyyy-MM-dd HH:mm", null),
                                    Subject = holiday.Company,
                                    Description = holiday.StartDate,
                                    LabelId = holiday.Type.Id
                                });
                            }
                        }
                        // Only reached when the response held holidays, which matches the rule on
                        // ListYearsAlreadyLoaded.
                        ListYearsAlreadyLoaded.Add(year);
                    }
                    await Task.Delay(50);
                    if (IsVisible)
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
        }
        /// <summary>
        /// Parses the string with the current culture and returns it as that culture's short date.
        /// </summary>
        public string GetCultureDate(string date)
        {
            return DateTime.Parse(date, CultureInfo.CurrentCulture).ToShortDateString();
        }
        void PerformClosePop()
        {
            PopVisible = false;
        }
        /// <summary>
        /// Uses the UI culture's two-letter language code, or falls back to "en" when that code is
        /// missing from the names of the first value of the first type. Only that one value is
        /// checked.
        /// </summary>
        private void Get2LettersISO()
        {
            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            if (HolidayTypes != null && !HolidayTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                TwoLetterISO = "en";
            }
        }
    }
    /// <summary>
    /// Gives every scheduler appointment white bold text; exposed to the view through
    /// StyleCustomiser.
    /// </summary>
    class AppointmentCustomizer : IAppointmentCustomizer
    {
        public void Customize(AppointmentViewModel appointment)
        {
            appointment.TextColor = Color.White;
            appointment.TextFontAttributes = FontAttributes.Bold;
        }
    }

}
