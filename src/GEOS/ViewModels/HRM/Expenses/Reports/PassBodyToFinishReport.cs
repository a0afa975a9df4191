using System;

namespace GEOS.ViewModels.HRM.Expenses.Reports
{
    /// <summary>
    /// What the report editor hands to the send page (as JSON in the route query): the report's
    /// ID, currency name, period and the abbreviation of its company.
    /// </summary>
    public class PassBodyToFinishReport
    {
        public int ID { get; set; }
        public string CurrencyName { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string Company { get; set; }
    }
}
