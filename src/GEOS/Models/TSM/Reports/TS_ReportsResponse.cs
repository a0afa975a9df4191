/*
 * Envelope returning a list of TechnicalAssistanceReport records with success, company, terms and
 * an Error.
 */
using System.Collections.Generic;

namespace GEOS.Models.TSM.Reports
{
    public class TS_ReportsResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<TechnicalAssistanceReport> TechnicalAssistanceReports { get; set; }
    }
}
