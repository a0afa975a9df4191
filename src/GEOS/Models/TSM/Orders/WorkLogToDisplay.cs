/*
 * Display row for a work log: employee photo and name, user id, and the date, times and total time
 * as preformatted strings; TotalTime is not computed here.
 */
using Xamarin.Forms;

namespace GEOS.Models.TSM.Orders
{
    public class WorkLogToDisplay
    {
        public int Id { get; set; }

        public ImageSource EmployeePhoto { get; set; }

        public string EmployeeName { get; set; }

        public int UserId { get; set; }

        public string Date { get; set; }

        public string DateToDisplay { get; set; }

        public string TimeIn { get; set; }

        public string TimeOut { get; set; }

        public string TotalTime { get; set; }
    }
}
