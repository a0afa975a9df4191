/*
 * Report creation body tied to an order by IdOrder, with name, string dates, remarks, creator and
 * requester ids, and a nullable ContactId that can stay null when no contact is given.
 */
namespace GEOS.Models.TSM.Reports
{
    public class TSM_ReportModelToPost
    {
        public string Name { get; set; }
        public int IdOrder { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Remarks { get; set; }
        public string CreationDate { get; set; }
        public int CreatorId { get; set; }
        public int RequesterId { get; set; }
        public int? ContactId { get; set; }
    }
}
