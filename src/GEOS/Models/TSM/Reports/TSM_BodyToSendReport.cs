namespace GEOS.Models.TSM.Reports
{
    /// <summary>
    /// Request body for e-mailing a report: the server builds and sends the message. TO holds the
    /// recipients' addresses separated by commas; IsHtmlBody is sent as text.
    /// </summary>
    public class TSM_BodyToSendReport
    {
        public string TO { get; set; }
        public string CC { get; set; }
        public string Source { get; set; }
        public string Subject { get; set; }
        public string IsHtmlBody { get; set; }
        public string Body { get; set; }
    }
}
