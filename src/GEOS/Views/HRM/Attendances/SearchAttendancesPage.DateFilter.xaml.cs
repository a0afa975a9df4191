/*
 * Builds a date-range filter panel that works only through bindings: its visibility, both dates,
 * their shared format and limits, an error flag and two commands all come from properties of the
 * returned view's binding context. Nothing appears until the caller places the returned view on
 * the page.
 */
using GEOS.ViewModels.HRM.Attendances;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
	public partial class SearchAttendancesPage : ContentPage
	{
        private View BuildDatesPopup()
        {
            var popup = new StackLayout();
            // The panel is built on every call, but it shows only while Pop_Date is true.
            popup.SetBinding(VisualElement.IsVisibleProperty, nameof(SearchAttendancesViewModel.Pop_Date));

            var closeButton = new Button();
            closeButton.SetBinding(Button.CommandProperty, nameof(SearchAttendancesViewModel.ClosePop_Date));

            var fromDatePicker = new DatePicker();
            fromDatePicker.SetBinding(DatePicker.FormatProperty, nameof(SearchAttendancesViewModel.FormatDate));
            fromDatePicker.SetBinding(DatePicker.DateProperty, nameof(SearchAttendancesViewModel.FromDate));
            // Both pickers bind the same MinDate and MaxDate, so each is held to one shared range.
            fromDatePicker.SetBinding(DatePicker.MinimumDateProperty, nameof(SearchAttendancesViewModel.MinDate));
            fromDatePicker.SetBinding(DatePicker.MaximumDateProperty, nameof(SearchAttendancesViewModel.MaxDate));

            var errorLabel = new Label();
            // The label gets no text binding here; only its visibility follows DisplayErrorDates.
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(SearchAttendancesViewModel.DisplayErrorDates));

            var toDatePicker = new DatePicker();
            toDatePicker.SetBinding(DatePicker.FormatProperty, nameof(SearchAttendancesViewModel.FormatDate));
            toDatePicker.SetBinding(DatePicker.DateProperty, nameof(SearchAttendancesViewModel.ToDate));
            toDatePicker.SetBinding(DatePicker.MinimumDateProperty, nameof(SearchAttendancesViewModel.MinDate));
            toDatePicker.SetBinding(DatePicker.MaximumDateProperty, nameof(SearchAttendancesViewModel.MaxDate));

            var applyButton = new Button();
            applyButton.SetBinding(Button.CommandProperty, nameof(SearchAttendancesViewModel.Apply_Dates));

            // StackLayout lays out children in the order they are added, so the error label sits
            // between the two pickers.
            popup.Children.Add(closeButton);
            popup.Children.Add(fromDatePicker);
            popup.Children.Add(errorLabel);
            popup.Children.Add(toDatePicker);
            popup.Children.Add(applyButton);

            return popup;
        }
	}
}
