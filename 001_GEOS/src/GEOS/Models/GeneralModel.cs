using System;
using System.Collections.Generic;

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
    }
    #endregion

    #region Companies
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
