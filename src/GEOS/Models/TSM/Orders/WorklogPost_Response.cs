/*
 * Extends GenericResponse with a Times object that holds one id.
 */
namespace GEOS.Models.TSM.Orders
{
    public class WorklogPost_Response : GenericResponse
    {
        public TimeIdClass Times { get; set; }
    }

    public class TimeIdClass
    {
        public int Id { get; set; }
    }
}
