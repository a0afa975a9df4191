/*
 * Service record combining a Status, an item, a work order, parts, work logs, user comments and a
 * change log. Assignee and Validator share the Validator_FindService type, and OpenDate and
 * EndDate are strings.
 */
using System.Collections.Generic;

namespace GEOS.Models.TSM.Orders
{
    public class TS_FindService
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public Status Status { get; set; }
        public ItemClass_FindService Item { get; set; }
        public WorkOrder_FindService WorkOrder { get; set; }
        public Validator_FindService Assignee { get; set; }
        public List<Parts_FindService> Parts { get; set; }
        public List<WorkLog_FindService> WorkLogs { get; set; }
        public List<UserComment_FindService> UserComments { get; set; }
        public List<ChangeLogs_FindService> Changelog { get; set; }
        public string OpenDate { get; set; }
        public string EndDate { get; set; }
        public Validator_FindService Validator { get; set; }
        public string TeltarexSite { get; set; }
    }
}
