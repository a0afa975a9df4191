/*
 * The result of posting an attendance report: the GenericResponse fields plus the id returned for
 * the report.
 */
namespace GEOS.Models.HRM.Attendances
{
    public class PostAttendancesReportResponse : GenericResponse
    {
        public AttendanceReportIdResponse AttendanceReport { get; set; }
    }

    public class AttendanceReportIdResponse
    {
        public int id { get; set; }
    }
}
