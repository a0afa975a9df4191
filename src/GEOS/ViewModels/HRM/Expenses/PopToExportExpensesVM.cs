/*
 * Backs a popup that sends a caller's selected expense ids either to a new report or to an
 * existing one. The constructor takes the candidate reports, the ids and the date span of those
 * expenses, then preselects the first report. Each selection checks whether the report's dates
 * cover that span and sets DateError, which in turn drives BtnSendEnable. The two radio flags
 * exclude each other: the new-report option always enables sending, while the existing-report
 * option enables it only without a date error. PerformSendExpensesToReport either hands the ids
 * off by message or rebuilds the chosen report with the merged ids and submits it through
 * EditReport.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace GEOS.ViewModels.HRM.Expenses
{
    public class PopToExportExpensesVM : BaseViewModel
    {
        #region Objects & Variables

        private APIServices api;
        /// <summary>
        /// Reused on every send; LoadEditedReportModel overwrites its header fields each time.
        /// </summary>
        private EditReportModel EditedReport;
        /// <summary>
        /// Holds the EditReport result, which the finally block checks to decide whether to
        /// announce success and close the popup.
        /// </summary>
        private GenericResponse PutResponse;

        /// <summary>
        /// Sent unchanged for a new report, or merged with the report's current expense ids for an
        /// existing one.
        /// </summary>
        private List<int> ExpensesSelected;

        /// <summary>
        /// MinDate and MaxDate bound the selected expenses; a report must cover this whole span to
        /// take them.
        /// </summary>
        private DateTime MaxDate;
        private DateTime MinDate;
        #endregion

        #region Constructor
        public PopToExportExpensesVM(List<ReportModel> availableReports, List<int> expensesSelected, DateTime maxDate, DateTime minDate)
        {
            api = new APIServices();
            EditedReport = new EditReportModel();

            ExpensesSelected = expensesSelected;

            AvailableReports = availableReports;

            MaxDate = maxDate;
            MinDate = minDate;


            // The chained assignment clears all three, so no option is chosen and sending starts
            // disabled.
            RB_ExistingReport = RB_NewReport = BtnSendEnable = false;

            // With zero or one report, MoreThanOneReport keeps its default of false.
            if (availableReports.Count > 1)
            {
                MoreThanOneReport = true;
            }

            // Assigning through the property runs CheckReportDateRange, so DateError is set before
            // any option is chosen.
            SelectedReport = availableReports.FirstOrDefault();
        }
        #endregion

        #region Validation methods

        /// <summary>
        /// Being async void, this returns to its caller at the first await; it does nothing while
        /// busy or while the send button is disabled.
        /// </summary>
        public async void PerformSendExpensesToReport()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;

            if (!BtnSendEnable)
                return;

            if (RB_NewReport)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                await Task.Delay(100);

                // The id list itself is the message sender, so subscribers to this message receive
                // the ids directly.
                MessagingCenter.Send(ExpensesSelected, "NewReportToExport_FromPopUp");

                await PopupNavigation.Instance.PopAsync();

            }
            else if (RB_ExistingReport && BtnSendEnable)
            {

                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Sending);

                    await Task.Delay(50);

                    // Must finish before LoadEditedReportModel, which copies UserID into
                    // ModifierId.
                    await GetUserID();

                    LoadEditedReportModel();

                    // This copies the caller's list, so the ids added below do not end up in
                    // ExpensesSelected.
                    EditedReport.ExpenseIdList = new List<int>(ExpensesSelected);

                    // Keeps the report's current expenses, for example selected ids 5 and 6 with a
                    // report holding 2 and 3 give 5, 6, 2, 3; duplicates are not removed.
                    if (SelectedReport.Expenses != null)
                    {
                        foreach (ExpenseClassInReport expense in SelectedReport.Expenses)
                        {
                            EditedReport.ExpenseIdList.Add(expense.Id);
                        }
                    }

                    PutResponse = await api.EditReport(EditedReport, SelectedReport.Id);
                }
                catch (Exception ex)
                {
                    // The error goes to App Center with the data from SendDataToAppCenter, then a
                    // no-connection popup is shown.
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    PopUpNoConnection PopUp = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(PopUp);
                }
                finally
                {
                    // Runs after both success and failure, so the loading dialog is always hidden.
                    UserDialogs.Instance.HideLoading();

                    if (PutResponse != null)
                    {
                        MessagingCenter.Send(this, "SuccessExportExpenses");
                        await PopupNavigation.Instance.PopAsync();
                    }
                }

            }
        }


        /// <summary>
        /// Both report dates are parsed exactly as yyyy-MM-dd; for example, a report from
        /// 2024-03-01 to 2024-03-31 with expenses from 03-05 to 03-20 gives no error, while
        /// expenses ending 04-02 set DateError.
        /// </summary>
        private void CheckReportDateRange(ReportModel report)
        {
            var expenseVMMinDate = DateTime.ParseExact(report.StartDate, "yyyy-MM-dd", null);
            var expenseVMMaxDate = DateTime.ParseExact(report.EndDate, "yyyy-MM-dd", null);

            if (DateTime.Compare(expenseVMMinDate, MinDate) <= 0 && DateTime.Compare(expenseVMMaxDate, MaxDate) >= 0)
            {
                DateError = false;
            }
            else if (DateTime.Compare(expenseVMMinDate, MinDate) > 0 || DateTime.Compare(expenseVMMaxDate, MaxDate) < 0)
            {
                DateError = true;
            }

        }

        /// <summary>
        /// Copies the selected report's header into the edit model; the Reason, Company and
        /// Currency ids are read from their nested objects.
        /// </summary>
        private void LoadEditedReportModel()
        {
            EditedReport.Name = SelectedReport.Name;
            EditedReport.ReasonId = SelectedReport.Reason.Id;
            EditedReport.CompanyId = SelectedReport.Company.Id;
            EditedReport.Advances = SelectedReport.Advances;
            EditedReport.StartDate = SelectedReport.StartDate;
            EditedReport.EndDate = SelectedReport.EndDate;
            EditedReport.CurrencyId = SelectedReport.Currency.Id;
            EditedReport.Remarks = SelectedReport.Remarks;
            // Stamps local time in invariant culture as yyyy-MM-dd HH:mm.
            EditedReport.ModificationDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            EditedReport.ModifierId = UserID;
        }
        #endregion


        #region Variables-properties binding

        public List<ReportModel> AvailableReports { get; set; }

        private ReportModel _selectedReport;
        public ReportModel SelectedReport
        {
            get
            {
                return _selectedReport;
            }
            set
            {
                SetProperty(ref _selectedReport, value);
                // Every new selection reruns the date check, which resets BtnSendEnable through
                // DateError even while the new-report option is chosen.
                CheckReportDateRange(value);
            }
        }

        private bool _rb_NewReport;
        public bool RB_NewReport
        {
            get
            {
                return _rb_NewReport;
            }
            set
            {
                SetProperty(ref _rb_NewReport, value);
                // Clearing the other flag keeps the two options mutually exclusive.
                if (value == true && RB_ExistingReport == true)
                {
                    RB_ExistingReport = false;
                }

                if (value == true)
                {
                    // A new report carries no date constraint, so sending is enabled at once.
                    BtnSendEnable = true;
                }
            }
        }

        private bool _rb_ExistingReport;
        public bool RB_ExistingReport
        {
            get
            {
                return _rb_ExistingReport;
            }
            set
            {
                SetProperty(ref _rb_ExistingReport, value);
                // Choosing this option sets BtnSendEnable back to the state given by DateError
                // for the selected report.
                if (value == true && RB_NewReport == true)
                {
                    RB_NewReport = false;
                }
                if (value == true)
                {
                    BtnSendEnable = !DateError;
                }
            }
        }

        private bool _btnSendEnable;
        public bool BtnSendEnable
        {
            get
            {
                return _btnSendEnable;
            }
            set
            {
                SetProperty(ref _btnSendEnable, value);
            }
        }

        private bool _moreThanOneReport;
        public bool MoreThanOneReport
        {
            get
            {
                return _moreThanOneReport;
            }
            set
            {
                SetProperty(ref _moreThanOneReport, value);
            }
        }


        private bool _dateError;
        public bool DateError
        {
            get
            {
                return _dateError;
            }
            set
            {
                SetProperty(ref _dateError, value);
                // The two checks together make BtnSendEnable the inverse of DateError on every
                // assignment.
                if (!value)
                {
                    BtnSendEnable = true;
                }
                if (value)
                {
                    BtnSendEnable = false;
                }
            }
        }
        #endregion
    }
}
