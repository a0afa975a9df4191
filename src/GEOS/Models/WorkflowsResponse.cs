/*
 * Shapes the workflows reply. Each Workflow lists transitions, and each Transition goes from a
 * StatusStart to a StatusEnd, with flags for whether a comment is required and whether an approval
 * is generated. StatusStart and StatusEnd have the same members but are separate types, so one
 * cannot be assigned to the other.
 */
using GEOS.Models.WMS;
using System.Collections.Generic;

namespace GEOS.Models
{
    public class WorkflowsResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<Workflow> Workflows { get; set; }
    }
    public class StatusEnd
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string HtmlColor { get; set; }
    }

    public class StatusStart
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public string HtmlColor { get; set; }
    }

    /// <summary>
    /// Each transition carries its own start and end status objects, so one status can arrive as
    /// several separate instances.
    /// </summary>
    public class Transition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> NameI18N { get; set; }
        public StatusStart StatusStart { get; set; }
        public StatusEnd StatusEnd { get; set; }
        public bool IsCommentRequired { get; set; }
        public bool IsApprovalGenerated { get; set; }
    }

    public class Workflow
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Transition> Transitions { get; set; }
    }
}
