/*
 * Carries one report as text ready for a list row: status colour and name, code, reference, group
 * and flag, raw and display dates, work-log images and count, services and day count.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using GEOS.Models.TSM;

namespace GEOS.Models.TSM.Reports
{
    public class ReportsInfoToDisplay
    {
        public int Id { get; set; }

        public string StatusColor { get; set; }
        public string StatusName { get; set; }
        public string Code { get; set; }
        public string Reference { get; set; }

        public string GroupInfo { get; set; }
        public string GroupCountry_Flag { get; set; }

        public string Date { get; set; }
        public string DateToDisplay { get; set; }

        // WorkLogs
        public List<EnumeratedItem> WorkLogsImages { get; set; }
        public bool MoreThan3WorklogCreators { get; set; }
        public string WorkLogCountString { get; set; }

        public string Services { get; set; }
        /// <summary>
        /// NumberDays is text, not a number, so any arithmetic on it needs parsing first.
        /// </summary>
        public string NumberDays { get; set; }
    }
}
