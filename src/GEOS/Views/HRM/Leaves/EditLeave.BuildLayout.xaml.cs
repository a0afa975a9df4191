/*
 * Builds the leave-editing page in code and binds every control to properties of
 * EditLeaveViewModel through the page's BindingContext. BuildLayout creates the controls, stacks
 * them into one form inside a ScrollView and sets that as the page content. The two helpers make
 * the date and time editors so that every date editor gets the same format and error bindings.
 */
using Acr.UserDialogs;

using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Scheduler;

using GEOS.Resources;
using GEOS.ViewModels.HRM.Leaves;

using Plugin.XamarinFormsSaveOpenPDFPackage;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
	public partial class EditLeave : ContentPage
	{

        #region Variables

        /// <summary>
        /// Tips gets no binding here, so its state is only reachable through this field.
        /// </summary>
        private Switch           Tips; // Control del HelpTips

        #endregion

        #region Layout

        /// <summary>
        /// Assigning Content at the end replaces whatever the page showed before, so a second call
        /// rebuilds every control and drops the old ones.
        /// </summary>
        private void BuildLayout()
        {
            var deleteItem = new ToolbarItem { Text = "Delete" };
            // Binding paths come from nameof, so renaming a view model property breaks the build
            // instead of silently leaving a binding unresolved.
            deleteItem.SetBinding(MenuItem.CommandProperty, nameof(EditLeaveViewModel.DeleteButton));
            ToolbarItems.Add(deleteItem);

            Tips = new Switch();

            var impersonateLabel = new Label();
            impersonateLabel.SetBinding(Label.TextProperty, nameof(EditLeaveViewModel.ImpersonateUser));
            var impersonatePanel = new StackLayout { Children = { impersonateLabel } };
            // The panel is hidden whenever IsImpersonate is false, while its label keeps tracking
            // ImpersonateUser.
            impersonatePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(EditLeaveViewModel.IsImpersonate));

            var allDaySwitch = new Switch();
            allDaySwitch.SetBinding(Switch.IsToggledProperty, nameof(EditLeaveViewModel.IsAllDayEvent));
            var allDayLabel = new Label();
            allDayLabel.SetBinding(Label.TextProperty, nameof(EditLeaveViewModel.LabelYesNo));
            var allDayPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { allDaySwitch, allDayLabel }
            };

            // The hour panel and the day panel each create separate editors for DateIn and
            // DateOut, so a date changed in one panel appears in the other. HourVisible and
            // IsAllDayEvent decide which panel shows.
            var hoursPanel = new StackLayout
            {
                Children =
                {
                    CreateDateEdit(nameof(EditLeaveViewModel.DateIn)),
                    CreateTimeEdit(nameof(EditLeaveViewModel.HourIn)),
                    CreateDateEdit(nameof(EditLeaveViewModel.DateOut)),
                    CreateTimeEdit(nameof(EditLeaveViewModel.HourOut))
                }
            };
            hoursPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(EditLeaveViewModel.HourVisible));

            var daysPanel = new StackLayout
            {
                Children =
                {
                    CreateDateEdit(nameof(EditLeaveViewModel.DateIn)),
                    CreateDateEdit(nameof(EditLeaveViewModel.DateOut))
                }
            };
            // The All Day switch is bound to IsAllDayEvent too, so toggling it on shows this panel
            // directly.
            daysPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(EditLeaveViewModel.IsAllDayEvent));

            var leaveTypeBox = new ComboBoxEdit();
            leaveTypeBox.SetBinding(ComboBoxEdit.ItemsSourceProperty, nameof(EditLeaveViewModel.LeavesTypesList));
            leaveTypeBox.SetBinding(ComboBoxEdit.SelectedItemProperty, nameof(EditLeaveViewModel.LeaveTypeSelected));

            var shiftBox = new ComboBoxEdit();
            shiftBox.SetBinding(ComboBoxEdit.ItemsSourceProperty, nameof(EditLeaveViewModel.UserShifts));
            shiftBox.SetBinding(ComboBoxEdit.SelectedItemProperty, nameof(EditLeaveViewModel.SelectedShift));
            // Error_NoShift marks the shift box as failing. ShiftBoxDropDownEnable can lock the
            // choice separately.
            shiftBox.SetBinding(ComboBoxEdit.HasErrorProperty, nameof(EditLeaveViewModel.Error_NoShift));
            shiftBox.SetBinding(VisualElement.IsEnabledProperty, nameof(EditLeaveViewModel.ShiftBoxDropDownEnable));

            var remarksEditor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            remarksEditor.SetBinding(Editor.TextProperty, nameof(EditLeaveViewModel.Remarks));

            var addAttachmentButton = new Button { Text = "+" };
            addAttachmentButton.SetBinding(Button.CommandProperty, nameof(EditLeaveViewModel.AddAttachment));

            var attachmentsView = new CollectionView();
            attachmentsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(EditLeaveViewModel.AttachmentsList));
            // The attachment list also has an IsReady binding of its own, besides the one
            // inherited from the form.
            attachmentsView.SetBinding(VisualElement.IsEnabledProperty, nameof(EditLeaveViewModel.IsReady));

            var form = new StackLayout
            {
                Children =
                {
                    Tips,
                    impersonatePanel,
                    allDayPanel,
                    hoursPanel,
                    daysPanel,
                    leaveTypeBox,
                    shiftBox,
                    remarksEditor,
                    addAttachmentButton,
                    attachmentsView
                }
            };
            // Disabling the form disables every child, including Tips and the add-attachment
            // button, until IsReady turns true.
            form.SetBinding(VisualElement.IsEnabledProperty, nameof(EditLeaveViewModel.IsReady));

            Content = new ScrollView { Content = form };
        }

        /// <summary>
        /// Every date editor binds HasError to the single ErrorDates flag, so one date error marks
        /// all four date editors at once.
        /// </summary>
        private DateEdit CreateDateEdit(string datePath)
        {
            var edit = new DateEdit();
            edit.SetBinding(DateEdit.DateProperty, datePath);
            edit.SetBinding(DateEdit.DisplayFormatProperty, nameof(EditLeaveViewModel.FormatDate));
            edit.SetBinding(DateEdit.HasErrorProperty, nameof(EditLeaveViewModel.ErrorDates));
            return edit;
        }

        /// <summary>
        /// Time editors bind only the time value; they get no display format or error flag.
        /// </summary>
        private TimeEdit CreateTimeEdit(string timePath)
        {
            var edit = new TimeEdit();
            edit.SetBinding(TimeEdit.TimeProperty, timePath);
            return edit;
        }

        #endregion

    }

}
