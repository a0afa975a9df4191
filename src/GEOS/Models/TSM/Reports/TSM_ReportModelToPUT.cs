/*
 * Report update body: name, string dates, remarks, requester and modifier ids, and a nullable
 * ContactId so a contact can be left unset.
 */
namespace GEOS.Models.TSM.Reports
{
    public class TSM_ReportModelToPUT
    {
        public string Name { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Remarks { get; set; }
        public int RequesterId { get; set; }
        public int? ContactId { get; set; }
        public string ModificationDate { get; set; }
        public int ModifierId { get; set; }
    }
}
