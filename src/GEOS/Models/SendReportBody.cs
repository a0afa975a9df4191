namespace GEOS.Models
{
    /// <summary>
    /// The e-mail the server sends with an expense report: TO and CC are comma-separated
    /// addresses, Source names the module ("HRM") and IsHtmlBody is the text "true" or "false".
    /// </summary>
    public class SendReportBody
    {
        public string Source { get; set; }
        public string TO { get; set; }
        public string CC { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string IsHtmlBody { get; set; }
    }
}
