/*
 * Work-log body with user_id and start and end times as strings.
 */
namespace GEOS.Models.TSM.Orders
{
    public class WorkLogToPost
    {
        public int user_id { get; set; }
        public string start_time { get; set; }
        public string end_time { get; set; }

        public int IdWorklog_ReceivedAfterPost { get; set; }
    }
}
