/*
 * Logged work span with an id, string start and end times, and its creator.
 */
namespace GEOS.Models.TSM.Orders
{
    public class WorkLog_FindService
    {
        public int Id { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public Creator_FindService Creator { get; set; }
    }
}
