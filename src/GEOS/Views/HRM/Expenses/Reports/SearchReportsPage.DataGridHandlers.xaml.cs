/*
 * Code-behind for a page that lists expense reports in a DevExpress data grid bound to the shared
 * SearchReportsModel.Current instance. Its handlers show or hide the filter row, pass a chosen end
 * date into the model's filters and reset them. A switch turns on multi-select mode, which the
 * model exposes as Chekchanged. The checkbox handlers then collect ReportId values in
 * lstIdSelected, and the save button passes that list to CancelAllReports before turning the mode
 * back off.
 */
using DevExpress.XamarinForms.Grid;
using GEOS.Helpers;
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SearchReportsPage : ContentPage
    {
        public SearchReportsPage()
        {
            InitializeComponent();

            // Every page instance binds to the same model object, so filter and check state lives
            // in the model rather than in the page.
            BindingContext = SearchReportsModel.Current;
        }

        /// <summary>
        /// Builds a horizontal row with the bound Name label on the left and an IsChecked checkbox
        /// on the right. The fontBoxes and TextBoxsColor resources must exist in the application
        /// resources, or the lookup throws.
        /// </summary>
        private static DataTemplate ItemToCheckTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout mainStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10)
                };

                Label label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = (double)Application.Current.Resources["fontBoxes"],
                    FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                    TextColor = (Color)Application.Current.Resources["TextBoxsColor"]
                };
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                mainStackLayout.Children.Add(label);

                var checkBox = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsChecked"));
                mainStackLayout.Children.Add(checkBox);

                ViewCell viewCell = new ViewCell { View = mainStackLayout };


                return viewCell;
            });
        }

        private void dgEmpleados_RowSelected(object sender, DataGridRowSelectedEventArgs e)
        {
            // Selecting a row clears the selection at once, so the grid never keeps a selected
            // row.
            dgReports.UnselectAllRows();
        }

        private void CollectionView_RowDoubleTapped(object sender, DataGridRowDoubleTappedEventArgs e)
        {
        }

        private void BtnFilter_Clicked(object sender, EventArgs e)
        {
            btnRow.IsVisible = !btnRow.IsVisible;
        }

        private void txtEndDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Only the end date is passed, as a nullable DateTime through the named parameter, and
            // the clean button is shown so the filter can be reset.
            SearchReportsModel.Current.SetFilters(SfEndDate: e.NewDate as DateTime?);
            cleanBtn.IsVisible = true;
        }

        private async void cleanClicked(object sender, EventArgs e)
        {
            cleanBtn.IsVisible = false;
            await SearchReportsModel.Current.ResetFilters();
        }

        /// <summary>
        /// ReportId values chosen for cancellation, filled by CheckBoxChecked and emptied on every
        /// switch toggle.
        /// </summary>
        List<string> lstIdSelected = new List<string>();
        private bool multiSelected = false;

        private void switchMC_Toggled(object sender, ToggledEventArgs e)
        {
            multiSelected = e.Value;
            lstIdSelected.Clear();
            if (!multiSelected)
            {
                // When the mode is turned off, the flag is cleared, every report is unchecked and
                // the select-all box and save button are reset. A null Reports list is treated as
                // empty.
                SearchReportsModel.Current.Chekchanged = false;
                foreach (var c in SearchReportsModel.Current.Reports ?? new List<ReportModel>())
                {
                    c.IsChecked = false;
                }
                chkAll.IsChecked = false;
                btnSave.IsVisible = false;
            }
            else
            {
                btnSave.IsVisible = true;
                SearchReportsModel.Current.Chekchanged = true;
            }
        }

        private void chkAll_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            foreach (var c in SearchReportsModel.Current.Reports ?? new List<ReportModel>())
            {
                // Outside multi-select mode, the select-all box unchecks every report whatever its
                // own state.
                c.IsChecked = SearchReportsModel.Current.Chekchanged ? (bool)(sender as CheckBox).IsChecked : false;
            }
        }

        private void CheckBoxChecked(object sender, CheckedChangedEventArgs e)
        {
            // In multi-select mode each checkbox adds or removes its own id. Otherwise the list
            // keeps at most the last checked id: checking A and then B leaves only B.
            if (SearchReportsModel.Current.Chekchanged)
            {
                if ((sender as CheckBox).IsChecked)
                {
                    lstIdSelected.Add((sender as CheckBox).GetParentBindingContext<ReportModel>().ReportId);
                }
                else
                {
                    lstIdSelected.Remove((sender as CheckBox).GetParentBindingContext<ReportModel>().ReportId);
                }
            }
            else
            {
                lstIdSelected.Clear();
                if ((sender as CheckBox).IsChecked)
                {
                    lstIdSelected.Add((sender as CheckBox).GetParentBindingContext<ReportModel>().ReportId);
                }
            }
        }

        private async void SaveClicked(object sender, EventArgs e)
        {
            try
            {
                // The button stays disabled while the cancel call is awaited, and the finally
                // block enables it again.
                btnSave.IsEnabled = false;
                await SearchReportsModel.Current.CancelAllReports(lstIdSelected);
                // Turning the switch off raises Toggled, which clears the list and unchecks every
                // report.
                switchMC.IsToggled = false;
                this.RegisterToastEvent(ToastMessageType.Success, "Se han cancelado correctamente");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                this.RegisterToastEvent(ToastMessageType.Error);
            }
            finally
            {
                btnSave.IsEnabled = true;
            }
        }
    }
}
