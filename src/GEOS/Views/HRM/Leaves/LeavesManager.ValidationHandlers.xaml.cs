/*
 * Drives a leave-management page by creating a LeavesManagerVM as BindingContext and forwarding
 * user gestures to it, with every load and update started as a discarded task. Switching the tab
 * bar records the shown tab on the view model and, for tabs 1 and 2, reloads that tab's data. The
 * action buttons first check that no update is running and that something is selected, then pass a
 * MakeAction or a cancel to the view model. Drawer handlers close the drawer and apply the view
 * model's selection mode, filter descriptors or sort descriptor to one of two list views chosen by
 * tab index. Each row's template is built in code, with HTML colour strings turned into colours by
 * a nested converter.
 */
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Grid;
using DevExpress.XamarinForms.Navigation;
using GEOS.Helpers;
using GEOS.Helpers.HRM.Leaves;
using GEOS.Models.HRM.Leaves;
using GEOS.ViewModels.HRM.Leaves;
using GEOS.Views.CheckLists;
using GEOS.Views.Helpers;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace GEOS.Views.HRM.Leaves
{
    public partial class LeavesManager : ContentPage
    {
        /// <summary>
        /// The view model must exist before IsBusy or LoadAllAsync are touched. IsBusy is raised
        /// before the load starts so the busy state shows at once, and the load task is discarded,
        /// so its exceptions never reach the constructor.
        /// </summary>
        public LeavesManager ()
        {
            InitializeComponent ();
            BindingContext = new LeavesManagerVM ();

            (BindingContext as LeavesManagerVM).IsBusy = true;
            _ = (BindingContext as LeavesManagerVM).LoadAllAsync ().ConfigureAwait (true);
        }

        #region ------------ View's element event ------------

        /// <summary>
        /// Re-selecting the tab already shown returns early, so no reload is started. Index 0 and
        /// any unknown index only record the new tab. Example: moving from tab 0 to tab 2 stores 2,
        /// sets IsBusy and starts LoadTeamAsync.
        /// </summary>
        void FDB_ItemChanged (System.Threading.Tasks.Task arg1, int currentIndex)
        {
            if (currentIndex == (BindingContext as LeavesManagerVM).ContextTagToDisplayIndex)
                return;

            switch (currentIndex)
            {
                case 0:
                default:
                    (BindingContext as LeavesManagerVM).ContextTagToDisplayIndex = currentIndex;
                    break;

                case 1:
                    (BindingContext as LeavesManagerVM).ContextTagToDisplayIndex = currentIndex;
                    (BindingContext as LeavesManagerVM).IsBusy = true;
                    _ = (BindingContext as LeavesManagerVM).LoadOtherAsync ().ConfigureAwait (true);
                    break;

                case 2:
                    (BindingContext as LeavesManagerVM).ContextTagToDisplayIndex = currentIndex;
                    (BindingContext as LeavesManagerVM).IsBusy = true;
                    _ = (BindingContext as LeavesManagerVM).LoadTeamAsync ().ConfigureAwait (true);
                    break;
            }
        }

        /// <summary>
        /// The five button handlers share the same two guards. A running update shows the "already
        /// doing" toast; an empty selection shows the "nothing selected" toast. Only then is the
        /// update started, without awaiting it. The selection test always reads
        /// FastListView_AllLeaveToDisplay, whichever tab is shown.
        /// </summary>
        void Handle_ButtonValidationClicked (object sender, System.EventArgs e)
        {
            if ((BindingContext as LeavesManagerVM).IsUpdating() == true)
            { ToastHelper.ShowToast (Helper.AlreadyDoingActionMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }
            if (FastListView_AllLeaveToDisplay == null || FastListView_AllLeaveToDisplay.SelectedItems == null || FastListView_AllLeaveToDisplay.SelectedItems.Count == 0)
            { ToastHelper.ShowToast(Helper.NoElementSelectedMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }

            // The view model reads the selected leaves itself; only the action kind is passed,
            // here VALIDATE.
            _ = (BindingContext as LeavesManagerVM).UpdateOtherLeavesWithCurrentActionAsync(MakeAction.VALIDATE);
        }

        void Handle_ButtonRevertValidationClicked (object sender, System.EventArgs e)
        {
            if ((BindingContext as LeavesManagerVM).IsUpdating() == true)
            { ToastHelper.ShowToast(Helper.AlreadyDoingActionMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return;  }
            if (FastListView_AllLeaveToDisplay == null || FastListView_AllLeaveToDisplay.SelectedItems == null || FastListView_AllLeaveToDisplay.SelectedItems.Count == 0)
            { ToastHelper.ShowToast(Helper.NoElementSelectedMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }

            _ = (BindingContext as LeavesManagerVM).UpdateOtherLeavesWithCurrentActionAsync(MakeAction.REVERT_VALIDATION);
        }

        void Handle_ButtonRejectClicked (object sender, System.EventArgs e)
        {
            if ((BindingContext as LeavesManagerVM).IsUpdating() == true)
            { ToastHelper.ShowToast(Helper.AlreadyDoingActionMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }
            if (FastListView_AllLeaveToDisplay == null || FastListView_AllLeaveToDisplay.SelectedItems == null || FastListView_AllLeaveToDisplay.SelectedItems.Count == 0)
            { ToastHelper.ShowToast(Helper.NoElementSelectedMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }

            _ = (BindingContext as LeavesManagerVM).UpdateOtherLeavesWithCurrentActionAsync(MakeAction.REJECT);
        }

        void Handle_ButtonRejectValidationClicked (object sender, System.EventArgs e)
        {
            if ((BindingContext as LeavesManagerVM).IsUpdating() == true)
            { ToastHelper.ShowToast(Helper.AlreadyDoingActionMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }
            if (FastListView_AllLeaveToDisplay == null || FastListView_AllLeaveToDisplay.SelectedItems == null || FastListView_AllLeaveToDisplay.SelectedItems.Count == 0)
            { ToastHelper.ShowToast(Helper.NoElementSelectedMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }

            _ = (BindingContext as LeavesManagerVM).UpdateOtherLeavesWithCurrentActionAsync(MakeAction.REJECT_VALIDATION);
        }

        /// <summary>
        /// Same guards as the validation buttons, but a cancel goes through
        /// CancelSelectedLeaveAsync instead of an action value.
        /// </summary>
        void Handle_ButtonCancelClicked (object sender, System.EventArgs e)
        {
            if ((BindingContext as LeavesManagerVM).IsUpdating() == true)
            { ToastHelper.ShowToast(Helper.AlreadyDoingActionMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }
            if (FastListView_AllLeaveToDisplay == null || FastListView_AllLeaveToDisplay.SelectedItems == null || FastListView_AllLeaveToDisplay.SelectedItems.Count == 0)
            { ToastHelper.ShowToast(Helper.NoElementSelectedMessage, Color.FromHex("#C74E3F"), Helper.ErrorIconSource); return; }

            _ = (BindingContext as LeavesManagerVM).CancelSelectedLeaveAsync();
        }

        #endregion

        #region ------------ Popup's event ------------

        void Handle_DisableRowsTapped (object sender, EventArgs e)
        {
            // Selection-mode state lives in the view model, so leaving multi-select is delegated
            // there rather than set on the lists directly.
            _ = (BindingContext as LeavesManagerVM).ResetToDefaultContextSelectionModeAsync();
        }

        /// <summary>
        /// The sender must be a PopupNavigationDrawer: any other type makes the cast yield null and
        /// the IsOpen assignment throw.
        /// </summary>
        void Handle_PersonalLeaveSyncfusionExpanderTapped(object sender, EventArgs e)
        {
            if (sender is null) return;

            (sender as DevExpress.XamarinForms.Navigation.PopupNavigationDrawer).IsOpen = false;

            // Here CurrentTagIndex 1 selects the all-leaves list; every other index switches the
            // personal list to multiple selection.
            if (FDB_LeaveManager.CurrentTagIndex == 1)
                FastListView_AllLeaveToDisplay.SelectionMode = DevExpress.XamarinForms.CollectionView.SelectionMode.Multiple;
            else
                FastListView_MyLeaveToDisplay.SelectionMode = DevExpress.XamarinForms.CollectionView.SelectionMode.Multiple;
        }

        void Handle_PersonalInformationsExpanderTapped (object sender, EventArgs e)
        {
            if (sender is null) return;

            // Closing the drawer and navigating are wrapped in a delegate, so they happen only if
            // and when Helper.TagSelectionAction invokes it.
            Helper.TagSelectionAction(new GEOS.Helpers.EventArguments.TagSelectionArgs
            {
                SelectionAction = () =>
                {
                    (sender as PopupNavigationDrawer).IsOpen = false;
                    _ = (BindingContext as LeavesManagerVM).NavigateToProfileTag();
                }
            });
        }

        /// <summary>
        /// Tab 0 targets the all-leaves list and tab 1 the personal list. Any other index, such as
        /// 2, closes the drawer but leaves both lists' filters as they were.
        /// </summary>
        void Handle_LeaveFiltersExpanderTapped (object sender, EventArgs e)
        {
            if (sender is null) return;

            (sender as PopupNavigationDrawer).IsOpen = false;

            int tagIndex = (BindingContext as LeavesManagerVM).ContextTagToDisplayIndex;

            // When IsOperationCierta is true, the target list's descriptors are cleared at the
            // first entry of ctm_FilterList and every entry's filterDescriptors are then added, and
            // an empty list leaves the current filters untouched.
            if ((BindingContext as LeavesManagerVM).IsOperationCierta)
            {
                // The flag makes Clear run only for the first entry, so descriptors from later
                // entries add up instead of replacing each other. Example: entries holding 2 and 1
                // descriptors leave the list with 3.
                bool isFirstFilter = true;
                (BindingContext as LeavesManagerVM).ctm_FilterList.ForEach(filter =>
                {
                    if (tagIndex == 0)
                    {
                        if (isFirstFilter)
                            FastListView_AllLeaveToDisplay.FilterDescriptors.Clear();
                        FastListView_AllLeaveToDisplay.FilterDescriptors.AddRange(filter.filterDescriptors);
                    }
                    else if (tagIndex == 1)
                    {
                        if (isFirstFilter)
                            FastListView_MyLeaveToDisplay.FilterDescriptors.Clear();
                        FastListView_MyLeaveToDisplay.FilterDescriptors.AddRange(filter.filterDescriptors);
                    }
                    isFirstFilter = false;

                });
            }
            else
            {
                // The list's filters are always replaced by the single collection here. If that
                // collection is empty, the list ends up with no filters.
                if (tagIndex == 0)
                {
                    FastListView_AllLeaveToDisplay.FilterDescriptors.Clear();
                    FastListView_AllLeaveToDisplay.FilterDescriptors.AddRange((BindingContext as LeavesManagerVM).notOperationCierta_FilterDescriptorCollection);
                }
                else if (tagIndex == 1)
                {
                    FastListView_MyLeaveToDisplay.FilterDescriptors.Clear();
                    FastListView_MyLeaveToDisplay.FilterDescriptors.AddRange((BindingContext as LeavesManagerVM).notOperationCierta_FilterDescriptorCollection);
                }
            }
        }

        /// <summary>
        /// Sorting replaces all existing descriptors with one entry of descriptorCollection.
        /// ctm_LeaveSortPickerIndex must be a valid index into that collection. Example: picker
        /// index 1 on tab 0 leaves descriptorCollection[1] as the only sort on the all-leaves list.
        /// </summary>
        void Handle_LeaveSortExpanderTapped (object sender, EventArgs e)
        {
            if (sender is null) return;

            (sender as PopupNavigationDrawer).IsOpen = false;

            int tagIndex = (BindingContext as LeavesManagerVM).ContextTagToDisplayIndex;

            if (tagIndex == 0)
            {
                FastListView_AllLeaveToDisplay.SortDescriptors.Clear();
                // Clearing first keeps a single active sort, so a new choice does not stack on the
                // previous one.
                FastListView_AllLeaveToDisplay.SortDescriptors.Add((BindingContext as LeavesManagerVM).descriptorCollection[(BindingContext as LeavesManagerVM).ctm_LeaveSortPickerIndex]);
            }
            else if (tagIndex == 1)
            {
                FastListView_MyLeaveToDisplay.SortDescriptors.Clear();
                FastListView_MyLeaveToDisplay.SortDescriptors.Add((BindingContext as LeavesManagerVM).descriptorCollection[(BindingContext as LeavesManagerVM).ctm_LeaveSortPickerIndex]);
            }
        }

        void Handle_DisplayLeavePopupTapped (object sender, EventArgs e)
        {
            // With nothing current the tap is ignored. Otherwise CurrentObject must be a
            // LeaveToDisplay, or the cast below throws.
            if ((BindingContext as LeavesManagerVM).CurrentObject is null) return;

            (BindingContext as LeavesManagerVM).IsBusy = true;
            // IsBusy is set before the read starts and the task is discarded, so the view model is
            // left to clear the busy state.
            _ = (BindingContext as LeavesManagerVM).ReadLeaveByIdAsync(((GEOS.Models.HRM.Leaves.LeaveToDisplay) (BindingContext as LeavesManagerVM).CurrentObject).LeaveId);
        }

        void onShowPopupActionClicked (object sender, EventArgs e)
        {
            // The indicator follows the tab: CurrentTagIndex 1 puts it at the bottom right, any
            // other index at the bottom left.
            if (FDB_LeaveManager.CurrentTagIndex == 1)
                FDB_LeaveManager.SelectedIndicator = SwitchItemPosition.BottomRight;
            else
                FDB_LeaveManager.SelectedIndicator = SwitchItemPosition.BottomLeft;
        }

        void OnPopupActionCompleted (object sender, EventArgs e)
        {
            // Returning the indicator to Center undoes the position set when the popup action was
            // shown.
            FDB_LeaveManager.SelectedIndicator = SwitchItemPosition.Center;
        }

        #endregion

        #region ------------ Leave item template ------------

        /// <summary>
        /// The factory runs once per realised row, so each row gets its own views and converter.
        /// Every binding path is relative to that row's LeaveToDisplay.
        /// </summary>
        static DataTemplate CreateLeaveToDisplayTemplate ()
        {
            return new DataTemplate (() =>
            {
                var htmlColorConverter = new HtmlColorConverter ();

                var selectionCheckBox = new CheckBox ();
                // TwoWay lets ticking the box write IsSelected back to the item, not just show it.
                selectionCheckBox.SetBinding (CheckBox.IsCheckedProperty, nameof (LeaveToDisplay.IsSelected), BindingMode.TwoWay);

                var manualIndicator = new BoxView { WidthRequest = 8, HeightRequest = 8 };
                manualIndicator.SetBinding (VisualElement.IsVisibleProperty, nameof (LeaveToDisplay.IsRegisteredManually));

                var statusBar = new BoxView { WidthRequest = 4 };
                // StatusColorHTML colours both the side bar and the status text through the same
                // converter.
                statusBar.SetBinding (BoxView.ColorProperty, nameof (LeaveToDisplay.StatusColorHTML), converter: htmlColorConverter);

                var statusLabel = new Label ();
                statusLabel.SetBinding (Label.TextProperty, nameof (LeaveToDisplay.StatusName));
                statusLabel.SetBinding (Label.TextColorProperty, nameof (LeaveToDisplay.StatusColorHTML), converter: htmlColorConverter);

                var typeLabel = new Label ();
                typeLabel.SetBinding (Label.TextProperty, nameof (LeaveToDisplay.TypeName));
                typeLabel.SetBinding (Label.TextColorProperty, nameof (LeaveToDisplay.TypeColorHTML), converter: htmlColorConverter);

                var timeRangeLabel = new Label ();
                timeRangeLabel.SetBinding (Label.TextProperty, nameof (LeaveToDisplay.TimeRange));

                var dateLabel = new Label ();
                dateLabel.SetBinding (Label.TextProperty, nameof (LeaveToDisplay.DateToDisplay));

                var attachmentIndicator = new BoxView { WidthRequest = 8, HeightRequest = 8 };
                attachmentIndicator.SetBinding (VisualElement.IsVisibleProperty, nameof (LeaveToDisplay.HaveAttachment));

                var totalTimeLabel = new Label ();
                totalTimeLabel.SetBinding (Label.TextProperty, nameof (LeaveToDisplay.TotalTime));

                // The row reads left to right: checkbox, status bar, a column that fills the spare
                // width, then the total time. The column holds type with its indicators, date,
                // time range and status.
                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        selectionCheckBox,
                        statusBar,
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children = { typeLabel, manualIndicator, attachmentIndicator }
                                },
                                dateLabel,
                                timeRangeLabel,
                                statusLabel
                            }
                        },
                        totalTimeLabel
                    }
                };
            });
        }

        /// <summary>
        /// Convert yields Color.FromHex for a non-empty string and Color.Default for null, an empty
        /// string or a non-string. Example: "" gives Color.Default.
        /// </summary>
        sealed class HtmlColorConverter : IValueConverter
        {
            public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is string html && !string.IsNullOrEmpty (html) ? Color.FromHex (html) : Color.Default;
            }

            /// <summary>
            /// Only a Color value yields its hex string; anything else yields null.
            /// </summary>
            public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is Color color ? color.ToHex () : null;
            }
        }

        #endregion
    }
}
