using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models
{
    //GET HOLIDAY
    #region GETHolidayModel
    public class CalendarResponse
    {
        /// <summary>
        /// Holiday reply; follows the same success, company, terms and error layout as
        /// GenericResponse.
        /// </summary>
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<Holiday> Holidays { get; set; }
    }
    public class HolidayAppointmentType
    {
        public int Id { get; set; }
        public string Caption { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// One holiday of a company. Dates come as "yyyy-MM-dd" and times as "HH:mm"; the calendar
    /// pages reuse the class for their rows, with the dates in the device's short format,
    /// HolidayType translated and VisibleNOTAllDay set.
    /// </summary>
    public class Holiday
    {
        public string Name { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }
        public string EndDate { get; set; }
        public string EndTime { get; set; }
        public bool AllDayEvent { get; set; }
        /// <summary>
        /// Abbreviation of the company whose holiday it is.
        /// </summary>
        public string Company { get; set; }
        public Type Type { get; set; }

        public EnumeratedItem HolidayType { get; set; }
        public bool VisibleNOTAllDay { get; set; }

        /// <summary>
        /// The row text of a holiday: its name and its hours.
        /// </summary>
        public string HolidayFrendly => Name + " (" + StartTime + " - " + EndTime + ")";
    }
    #endregion

    #region Companies
    /// <summary>
    /// A company or plant of the group. The Is* flags are 1 or 0; the companies page fills the
    /// display fields (Image_Source, HeightImage, BusinessTypeTranslated) itself.
    /// </summary>
    public class CompaniesItem
    {
        public int Id { get; set; }
        public string Abbreviation { get; set; }
        public string RegisteredName { get; set; }
        public string RegisteredNumber { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Zipcode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string CountryISO2 { get; set; }
        public Continent Continent { get; set; }
        public string Phone { get; set; }
        public string Plant { get; set; }
        public Type BusinessType { get; set; }
        public int IsCompany { get; set; }
        public int IsLocation { get; set; }
        public int IsOrganization { get; set; }

        public string BusinessTypeTranslated { get; set; }
        public ImageSource Image_Source { get; set; }
        public double HeightImage { get; set; }
    }

    /// <summary>
    /// The company an expense report belongs to.
    /// </summary>
    public class Company
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Companies reply; Companies may be null when success is false.
    /// </summary>
    public class CompaniesModel
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<CompaniesItem> Companies { get; set; }
    }
    /// <summary>
    /// Offset from UTC split into hours and minutes.
    /// </summary>
    public class CurrentOffsetUTC
    {
        public int Hours { get; set; }
        public int Minutes { get; set; }
    }

    /// <summary>
    /// Date and time are kept as strings, so no time zone conversion is done here.
    /// </summary>
    public class TimeZone
    {
        public string Name { get; set; }
        public string CurrentDate { get; set; }
        public string CurrentTime { get; set; }
        public CurrentOffsetUTC CurrentOffsetUTC { get; set; }
    }

    public class Continent
    {
        public int Id { get; set; }
        public string Iso2 { get; set; }
        public string Name { get; set; }
    }
    #endregion
    /// <summary>
    /// Languages reply; each language carries its names in other languages in NameI18N.
    /// </summary>
    public class LanguagesResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<Language> Languages { get; set; }
    }

    public class Language
    {
        public int Id { get; set; }
        public string ISO2 { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string Image { get; set; }
    }
}
