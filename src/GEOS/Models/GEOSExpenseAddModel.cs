/*
 * Request bodies for creating attendees, expenses and reports, plus holders for attachments,
 * attendee people and deletions. Each creation body carries a creation date and creator id, while
 * BodyToDelete carries a modification date and modifier id instead. AddReportModel lists the ids
 * of the expenses to put in the new report.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models
{
    public class AddAttendeeModel
    {
        public int TypeId { get; set; }
        /// <summary>
        /// Nullable, so an attendee can be sent with no person id; AttendeePersonInfo keeps the
        /// same nullable pair of type id and person id.
        /// </summary>
        public int? PersonId { get; set; }
        public string CreationDate { get; set; }
        public int CreatorId { get; set; }
    }
    public class AddExpenseModel
    {
        public string Date { get; set; }
        public int TypeId { get; set; }
        public string Summary { get; set; }
        public double Amount { get; set; }
        public double Tip { get; set; }
        public int CurrencyId { get; set; }
        public int PaymentMethodId { get; set; }
        public string Remarks { get; set; }
        public Locationii Location { get; set; }
        public string CreationDate { get; set; }
        public int CreatorId { get; set; }
        public string Time { get; set; }
    }
    public class AddReportModel
    {
        public int CompanyId { get; set; }
        public string Name { get; set; }
        public int ReasonId { get; set; }
        public int CurrencyId { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// Advances is a float, unlike the double Amount and Tip in AddExpenseModel.
        /// </summary>
        public float Advances { get; set; }
        public List<int> ExpenseIdList { get; set; }
        public string CreationDate { get; set; }
        public int CreatorId { get; set; }
        public string Remarks { get; set; }
    }

    public class AttachmentITEM
    {
        public int ID { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileLegend { get; set; }
        public int TypeAttach { get; set; }
        public string TypeString { get; set; }
        public bool IsPDF { get; set; }
        public bool IsFile { get; set; }
        public string FileIcon { get; set; }
        public bool IsImage { get; set; }
        /// <summary>
        /// The file's raw content kept with its path and name; IsPDF, IsFile and IsImage are
        /// separate booleans, and nothing here keeps them mutually exclusive.
        /// </summary>
        public byte[] FileBytes { get; set; }
        public ImageSource ImageSource { get; set; }
    }

    public class AttendeePersonInfo
    {
        public int TypeId { get; set; }
        public int? PersonId { get; set; }
        public string Name { get; set; }
        public string NameAbbreviation { get; set; }
        public ImageSource ImageSource { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Colour of the round badge behind the attendee's picture; it tells the kind of attendee.
        /// </summary>
        public Color BackgroundColor { get; set; }
    }

    public class BodyToDelete
    {
        public string ModificationDate { get; set; }
        public int ModifierId { get; set; }
    }
}
