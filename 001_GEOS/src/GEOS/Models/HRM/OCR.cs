using System;

namespace GEOS.Models.HRM
{
    /// <summary>
    /// Envelope for the receipt reading result; Expense holds the raw text and the fields taken
    /// from it.
    /// </summary>
    public class OCRResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        public OCRExpense Expense { get; set; }
    }

    public class OCRExpense
    {
        public String ParsedText { get; set; }
        public ProcessedFields ProcessedFields { get; set; }
    }
}
