using System;
using System.Collections.Generic;

namespace GEOS.ViewModels.HRM.Expenses.Reports
{
    /// <summary>
    /// Filter criteria for reports; plants and status hold names, and an empty list lets every
    /// value through.
    /// </summary>
    public class FilterReports
    {
        public List<string> plants { get; set; }
        public List<string> status { get; set; }
        public double minAmount { get; set; }
        public double maxAmount { get; set; }
        public DateTime minDate { get; set; }
        public DateTime maxDate { get; set; }
    }
}
