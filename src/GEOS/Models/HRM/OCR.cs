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

    /// <summary>
    /// Fields read from the receipt, as text: Date as "yyyy-MM-dd", Time as "HH:mm", Currency as
    /// a currency code. A field that was not found is empty.
    /// </summary>
    public class ProcessedFields
    {
        public String Vendor { get; set; }
        public String Date { get; set; }
        public String Time { get; set; }
        public String Amount { get; set; }
        public String Currency { get; set; }
    }
}
