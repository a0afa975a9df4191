/*
 * Request bodies for editing an expense or a report; they carry the same kind of fields as the add
 * bodies, but with a modification date and modifier id in place of the creation ones.
 */
using System.Collections.Generic;

namespace GEOS.Models
{
    public class EditExpenseModel
    {
        public string Date { get; set; }
        public string Time { get; set; }
        public int TypeId { get; set; }
        public string Summary { get; set; }
        public double Amount { get; set; }
        public double Tip { get; set; }
        public int CurrencyId { get; set; }
        public int PaymentMethodId { get; set; }
        public string Remarks { get; set; }
        public Locationii Location { get; set; }
        public string ModificationDate { get; set; }
        public int ModifierId { get; set; }
    }
    public class EditReportModel
    {
        public string Name { get; set; }
        public int CompanyId { get; set; }
        public int CurrencyId { get; set; }
        public int ReasonId { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// Advances is a float, while the amounts in EditExpenseModel are doubles.
        /// </summary>
        public float Advances { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// List of expense ids sent with the report edit, as in AddReportModel.
        /// </summary>
        public List<int> ExpenseIdList { get; set; }
        public string ModificationDate { get; set; }
        public int ModifierId { get; set; }
    }
}
