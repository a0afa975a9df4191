/*
 * Holds leave filter criteria: lists of statuses and types, a minimum and maximum date, and a
 * nullable all-day flag.
 */
using System;
using System.Collections.Generic;

namespace GEOS.ViewModels.HRM.Leaves
{
    public class FilterLeaves
    {
        public List<string> status { get; set; }
        public List<string> types { get; set; }
        public DateTime minDate { get; set; }
        public DateTime maxDate { get; set; }
        public bool? isAllDayEvent { get; set; }

        public FilterLeaves() { }
    }
}
