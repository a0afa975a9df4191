/*
 * The reply to a leaves report request: success flag, company, terms and error. LeavesReport
 * carries only the report id.
 */
namespace GEOS.Models.HRM.Leaves
{
    public class LeavesReportResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public LeavesReportResp LeavesReport { get; set; }
    }

    public class LeavesReportResp
    {
        public int id { get; set; }
    }
}
