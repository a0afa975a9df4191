using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models
{
    #region ExpenseList
    /// <summary>
    /// One row of the expense list; only IsSelected, SwipeText and SwipeColor raise
    /// PropertyChanged, so only those refresh the row on their own.
    /// </summary>
    public class ExpenseListITEM : System.ComponentModel.INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Date { get; set; }
        public string Summary { get; set; }
        /// <summary>
        /// Total as text for display; TotalAmountDouble holds the same total as a number for sums.
        /// </summary>
        public string Tot_Amount { get; set; }
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        public string Symbol { get; set; }
        public string PaymentImage { get; set; }
        public int PaymentIdType { get; set; }

        private bool isSelected;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set c1essor of each property
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Determines if it is selected when Multiselect
        /// </summary>
        public bool IsSelected { get { return isSelected; } set { isSelected = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// Tells whether the expense already belongs to a report.
        /// </summary>
        public bool HasLinkedReport { get; set; }

        private string swipeText;
        private string swipeColor;

        /// <summary>
        /// The swipe label and color can change while the row is on screen, so they raise a change
        /// notice.
        /// </summary>
        public string SwipeText { get { return swipeText; } set { swipeText = value; NotifyPropertyChanged(); } }
        public string SwipeColor { get { return swipeColor; } set { swipeColor = value; NotifyPropertyChanged(); } }

        public string HtmlColor { get; set; }
        public string ImageName { get; set; }
        public bool HaveAttach { get; set; }
        public string StatusName { get; set; }
        public string HtmlStatusColor { get; set; }
        public bool IsRemoved { get; set; }
        public int IDCurr { get; set; }
        public int IDCategory { get; set; }
        public double TotalAmountDouble { get; set; }
        /// <summary>
        /// Date as it came from the server, kept apart from Date, which may be reformatted for
        /// display.
        /// </summary>
        public string OriginalDate { get; set; }
        public bool HaveAttendees { get; set; }

        /// <summary>
        /// Attendee count as text; Attendees holds the employee and customer counts.
        /// </summary>
        public string NumberAttendees { get; set; }
        public AttendeesClassInReport Attendees { get; set; }
    }
    #endregion ExpenseList
    #region AddExpense
    /// <summary>
    /// Reply to adding an expense; Expense.id is the ID of the new expense.
    /// </summary>
    public class ExpenseResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        public ExpenseID Expense { get; set; }
    }

    public class ExpenseID
    {
        public int id { get; set; }
    }
    #endregion AddExpense
    #region AddReport
    /// <summary>
    /// Reply to adding a report; ExpenseReport.id is the ID of the new report.
    /// </summary>
    public class ReportResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        public ExpenseReport ExpenseReport { get; set; }
    }

    public class ExpenseReport
    {
        public int id { get; set; }
    }
    #endregion AddReport
    #region ReportList
    /// <summary>
    /// Reply holding the list of reports.
    /// </summary>
    public class ReportsResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }

        // This is the property that contains the list we want to see in a table
        public List<ReportModel> ExpenseReports { get; set; }
    }

    /// <summary>
    /// A report as received and shown; only IsSelected raises PropertyChanged, and the display
    /// fields below are filled on the device.
    /// </summary>
    public class ReportModel : System.ComponentModel.INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public Company Company { get; set; }
        public Employee Employee { get; set; }
        public string Name { get; set; }
        public Reason Reason { get; set; }
        public Currency Currency { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public float Advances { get; set; }
        public List<ExpenseClassInReport> Expenses { get; set; }
        public string CreationDate { get; set; }
        public CreatorReport Creator { get; set; }
        public string ModificationDate { get; set; }
        public Modifer Modifer { get; set; }
        public string Remarks { get; set; }
        public Status Status { get; set; }


        private bool isSelected;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set c1essor of each property
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Determines if it is selected when Multiselect
        /// </summary>
        public bool IsSelected { get { return isSelected; } set { isSelected = value; NotifyPropertyChanged(); } }
        // Parameter for displaying the total number of expenses
        public string NumberExpenses { get; set; }
        // Parameter for displaying the number of days in this report
        public string NumberDays { get; set; }
        // Parameter for the total amount of money
        public string TotalMoney { get; set; }
        /// <summary>
        /// Numeric total behind TotalMoney, kept as a number for sums.
        /// </summary>
        public double TotalAmount { get; set; }
        // Parameter for displaying the dates in the report list in the expected format for the user
        public string DateToDisplay { get; set; }
        public string StatusName { get; set; }
        public string HtmlStatusColor { get; set; }
    }
    public class Modifer
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }

    public class CreatorReport
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// An expense as nested in a report; Attachment only tells whether files exist.
    /// </summary>
    public class ExpenseClassInReport
    {
        public int Id { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public Type Type { get; set; }
        public Category Category { get; set; }
        public string Summary { get; set; }
        public double Amount { get; set; }
        public double Tip { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public string Remarks { get; set; }
        public bool Attachment { get; set; }
        public AttendeesClassInReport Attendees { get; set; }
    }
    /// <summary>
    /// Attendee counts per kind; the total is EmployeeCount plus CustomerCount, for example 2 + 3 =
    /// 5.
    /// </summary>
    public class AttendeesClassInReport
    {
        public int EmployeeCount { get; set; }
        public int CustomerCount { get; set; }
    }
    public class Reason
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }


    #endregion
    #region SendReport
    /// <summary>
    /// Reply to sending a report; warning may be set even when success is true.
    /// </summary>
    public class SendReportResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public Warning warning { get; set; }
    }

    public class Warning
    {
        public string code { get; set; }
        public string info { get; set; }
    }
    #endregion SendReport
}
