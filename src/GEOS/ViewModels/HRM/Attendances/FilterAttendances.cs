/*
 * Plain holder for attendance filter criteria: the allowed status and type names plus date and
 * hour bounds, with no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace GEOS.ViewModels.HRM.Attendances
{
    public class FilterAttendances
    {
        public List<string> status { get; set; }
        public List<string> types { get; set; }
        public DateTime minDate { get; set; }
        public DateTime maxDate { get; set; }
        public DateTime minHour { get; set; }
        public DateTime maxHour { get; set; }
    }
}
