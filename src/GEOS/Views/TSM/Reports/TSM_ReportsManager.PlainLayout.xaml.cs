/*
 * Builds the reports page in code rather than markup, and ties each control to a view model
 * property by name. Bindings are resolved against the page's binding context, so these names must
 * match the view model's properties. The country expander, the date filters, the report list and
 * the empty-state area each depend on flags in the view model. The controls do no logic of their
 * own: button presses reach the view model through bound commands.
 */
using GEOS.Models;
using GEOS.ViewModels.TSM.Reports;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_ReportsManager : ContentPage
    {
        /// <summary> Builds the page layout and binds it to the <see cref="TSM_ReportsManagerViewModel"/>. </summary>
        void BuildReportsLayout()
        {
            // The banner shows the impersonated user's text and appears only while IsImpersonate
            // is true.
            var impersonateLabel = new Label();
            impersonateLabel.SetBinding(Label.TextProperty, nameof(TSM_ReportsManagerViewModel.ImpersonateUser));
            var impersonateBanner = new StackLayout { Children = { impersonateLabel } };
            impersonateBanner.SetBinding(VisualElement.IsVisibleProperty, nameof(TSM_ReportsManagerViewModel.IsImpersonate));

            // The expander's open state is two-way linked to IsExpanded, so the view model can
            // collapse it after a search.
            var countryExpander = new Expander();
            countryExpander.SetBinding(Expander.IsExpandedProperty, nameof(TSM_ReportsManagerViewModel.IsExpanded));

            var countryImage = new Image();
            // A dotted path reads ImagePath from the current CurrentCountry, so changing the
            // country should update the image and the name.
            countryImage.SetBinding(Image.SourceProperty, nameof(TSM_ReportsManagerViewModel.CurrentCountry) + "." + nameof(EnumeratedItem.ImagePath));
            var countryNameLabel = new Label();
            countryNameLabel.SetBinding(Label.TextProperty, nameof(TSM_ReportsManagerViewModel.CurrentCountry) + "." + nameof(EnumeratedItem.Namel18N));
            var expanderHeader = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { countryImage, countryNameLabel } };
            expanderHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(TSM_ReportsManagerViewModel.ExpanderTitleVisible));
            countryExpander.Header = expanderHeader;

            // The picker lists CountriesList_ToSearch and shows each item's Namel18N, and the
            // chosen item flows into SelectedCountry.
            var countryPicker = new Picker { ItemDisplayBinding = new Binding(nameof(EnumeratedItem.Namel18N)) };
            countryPicker.SetBinding(Picker.ItemsSourceProperty, nameof(TSM_ReportsManagerViewModel.CountriesList_ToSearch));
            countryPicker.SetBinding(Picker.SelectedItemProperty, nameof(TSM_ReportsManagerViewModel.SelectedCountry));

            var cancelButton = new Button();
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, nameof(TSM_ReportsManagerViewModel.CancelBtnVisible));
            cancelButton.SetBinding(Button.CommandProperty, nameof(TSM_ReportsManagerViewModel.CancelButton));

            var searchButton = new Button();
            // This button takes its visibility from CancelBtnVisible, so it appears and hides
            // together with the cancel button.
            searchButton.SetBinding(VisualElement.IsVisibleProperty, nameof(TSM_ReportsManagerViewModel.CancelBtnVisible));
            searchButton.SetBinding(Button.CommandProperty, nameof(TSM_ReportsManagerViewModel.SearchCountry));

            // The image button runs the same SearchCountry command but has its own flag,
            // InitialBtnVisible.
            var initialSearchButton = new ImageButton();
            initialSearchButton.SetBinding(VisualElement.IsVisibleProperty, nameof(TSM_ReportsManagerViewModel.InitialBtnVisible));
            initialSearchButton.SetBinding(ImageButton.CommandProperty, nameof(TSM_ReportsManagerViewModel.SearchCountry));

            countryExpander.Content = new StackLayout
            {
                Children =
                {
                    countryPicker,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cancelButton, searchButton, initialSearchButton } }
                }
            };

            var mainLayout = new StackLayout();
            // Opacity is set on the outer layout, so one PageOpacity value dims every child at
            // once.
            mainLayout.SetBinding(VisualElement.OpacityProperty, nameof(TSM_ReportsManagerViewModel.PageOpacity));

            // The indicator always spins, so IsVisible alone decides whether a busy state is
            // shown.
            var busyIndicator = new ActivityIndicator { IsRunning = true };
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(TSM_ReportsManagerViewModel.IsVisible));

            var filterLayout = new StackLayout();
            // The date filters share ExpanderTitleVisible with the expander header, so both appear
            // and hide together.
            filterLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(TSM_ReportsManagerViewModel.ExpanderTitleVisible));

            var startDatePicker = new DatePicker();
            startDatePicker.SetBinding(DatePicker.FormatProperty, nameof(TSM_ReportsManagerViewModel.FormatDate));
            startDatePicker.SetBinding(DatePicker.DateProperty, nameof(TSM_ReportsManagerViewModel.StartDate));

            var endDatePicker = new DatePicker();
            endDatePicker.SetBinding(DatePicker.FormatProperty, nameof(TSM_ReportsManagerViewModel.FormatDate));
            endDatePicker.SetBinding(DatePicker.DateProperty, nameof(TSM_ReportsManagerViewModel.EndDate));

            filterLayout.Children.Add(startDatePicker);
            filterLayout.Children.Add(endDatePicker);

            var reportsList = new CollectionView();
            reportsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(TSM_ReportsManagerViewModel.ReportsToDisplay));

            var reportsCountLabel = new Label();
            reportsCountLabel.SetBinding(Label.TextProperty, nameof(TSM_ReportsManagerViewModel.ReportsCount));

            var newReportButton = new Button();
            newReportButton.SetBinding(Button.CommandProperty, nameof(TSM_ReportsManagerViewModel.NewReportButton));

            // This button runs the same NewReportButton command as the one above; it sits in the
            // empty-state area.
            var noReportsNewButton = new Button();
            noReportsNewButton.SetBinding(Button.CommandProperty, nameof(TSM_ReportsManagerViewModel.NewReportButton));
            var noReportsLayout = new StackLayout { Children = { noReportsNewButton } };
            noReportsLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(TSM_ReportsManagerViewModel.IsNoReportsVisible));

            // Children stack top to bottom in the order they are added, so this order is the
            // on-screen order.
            mainLayout.Children.Add(impersonateBanner);
            mainLayout.Children.Add(countryExpander);
            mainLayout.Children.Add(busyIndicator);
            mainLayout.Children.Add(filterLayout);
            mainLayout.Children.Add(reportsList);
            mainLayout.Children.Add(reportsCountLabel);
            mainLayout.Children.Add(newReportButton);
            mainLayout.Children.Add(noReportsLayout);

            // Setting Content replaces whatever the page showed before with this layout tree.
            Content = mainLayout;
        }
    }
}
