/*
 * Builds a date-range filter in code, with every control bound by property name to the inherited
 * binding context. The all-day button sits outside a popup whose open state follows Pop_Date.
 * Inside the popup, two pickers edit FromDate and ToDate within the same MinDate and MaxDate
 * bounds and FormatDate. An error label placed between them shows when DisplayErrorDates is true.
 */
using DevExpress.XamarinForms.Popup;
using Xamarin.Forms;

namespace GEOS.Views.HRM.Leaves
{
    public partial class SearchLeavesPage : ContentPage
    {
        /// <summary>
        /// These are assigned only when BuildDateFilter runs, and are null before that.
        /// </summary>
        private DXPopup OpenDates;
        private DatePicker Date1;
        private DatePicker Date2;

        private View BuildDateFilter()
        {
            var allDayButton = new Button();
            allDayButton.SetBinding(Button.CommandProperty, "Apply_AllDayEvent");

            OpenDates = new DXPopup();
            OpenDates.SetBinding(DXPopup.IsOpenProperty, "Pop_Date");

            var closeButton = new Button();
            closeButton.SetBinding(Button.CommandProperty, "ClosePop_Date");

            Date1 = new DatePicker();
            Date1.SetBinding(DatePicker.FormatProperty, "FormatDate");
            Date1.SetBinding(DatePicker.DateProperty, "FromDate");
            Date1.SetBinding(DatePicker.MinimumDateProperty, "MinDate");
            Date1.SetBinding(DatePicker.MaximumDateProperty, "MaxDate");

            var errorDates = new Label();
            errorDates.SetBinding(VisualElement.IsVisibleProperty, "DisplayErrorDates");

            Date2 = new DatePicker();
            Date2.SetBinding(DatePicker.FormatProperty, "FormatDate");
            Date2.SetBinding(DatePicker.DateProperty, "ToDate");
            Date2.SetBinding(DatePicker.MinimumDateProperty, "MinDate");
            Date2.SetBinding(DatePicker.MaximumDateProperty, "MaxDate");

            var applyButton = new Button();
            applyButton.SetBinding(Button.CommandProperty, "Apply_Dates");

            // The child order sets the on-screen order: close button, from-date picker, error
            // label, to-date picker, then the apply button.
            OpenDates.Content = new StackLayout
            {
                Children = { closeButton, Date1, errorDates, Date2, applyButton }
            };

            // The popup's content is set before the popup is added to the returned layout.
            return new StackLayout
            {
                Children = { allDayButton, OpenDates }
            };
        }
    }
}
