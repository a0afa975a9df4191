/*
 * Builds the reports page's whole view tree in code: an impersonation banner, a country picker in
 * an expander, a start/end date row, the reports list with a count footer, and an empty-state
 * label. Nearly every text, visibility flag and command is bound by path to the page's binding
 * context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using DevExpress.XamarinForms.Editors;
using Xamarin.Essentials;
using GEOS.Models;
using GEOS.Models.TSM.Reports;
using GEOS.ViewModels.TSM.Reports;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_ReportsManager : ContentPage
    {
        private void InitializeComponent()
        {
            SetBinding(TitleProperty, Translate("Reports"));
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                IconOverride = Device.RuntimePlatform == Device.iOS ? ImageSource.FromFile("ic_arrow_back_ios") : null
            });

            // Impersonation banner
            var impersonateLabel = new Label
            {
                TextColor = Color.White,
                Text = "Impersonate:",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };
            var impersonateUserLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 14
            };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");

            var impersonateFrame = new Frame
            {
                BackgroundColor = Color.FromRgb(0, 80, 159),
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, -10),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(-15),
                    Children = { impersonateLabel, impersonateUserLabel }
                }
            };
            impersonateFrame.SetBinding(VisualElement.IsVisibleProperty, "IsImpersonate");

            // Country expander header
            var countryFlag = new Image
            {
                WidthRequest = 35,
                HeightRequest = 35,
                VerticalOptions = LayoutOptions.Center
            };
            countryFlag.SetBinding(Image.SourceProperty, "CurrentCountry.ImagePath");

            var countryName = new Label { VerticalTextAlignment = TextAlignment.Center };
            countryName.SetBinding(Label.TextProperty, "CurrentCountry.Namel18N");
            Grid.SetColumn(countryName, 1);

            var expandIcon = new Image
            {
                Source = "ic_expand_blue.png",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30
            };
            Grid.SetColumn(expandIcon, 2);

            var expanderHeader = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(30) }
                },
                Children = { countryFlag, countryName, expandIcon }
            };
            expanderHeader.SetBinding(VisualElement.IsVisibleProperty, "ExpanderTitleVisible");

            // Country expander content
            var countryCombo = new ComboBoxEdit
            {
                ApplyItemTemplateToSelectedItem = true,
                ItemTemplate = CreateEnumeratedItemTemplate()
            };
            countryCombo.SetBinding(EditBase.LabelTextProperty, Translate("Country"));
            countryCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, "CountriesList_ToSearch");
            countryCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedCountry");

            var cancelButton = new Button();
            cancelButton.SetBinding(Button.TextProperty, Translate("Cancel"));
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, "CancelBtnVisible");
            cancelButton.SetBinding(Button.CommandProperty, "CancelButton");

            var searchButton = new Button();
            searchButton.SetBinding(Button.TextProperty, Translate("Search"));
            searchButton.SetBinding(VisualElement.IsVisibleProperty, "CancelBtnVisible");
            searchButton.SetBinding(Button.CommandProperty, "SearchCountry");
            Grid.SetColumn(searchButton, 1);

            var initialSearchButton = new Button();
            initialSearchButton.SetBinding(Button.TextProperty, Translate("Search"));
            initialSearchButton.SetBinding(VisualElement.IsVisibleProperty, "InitialBtnVisible");
            initialSearchButton.SetBinding(Button.CommandProperty, "SearchCountry");
            Grid.SetColumn(initialSearchButton, 0);
            Grid.SetColumnSpan(initialSearchButton, 2);

            var buttonsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Margin = new Thickness(0, 10, 0, 0),
                Children = { cancelButton, searchButton, initialSearchButton }
            };

            var countryExpander = new Xamarin.CommunityToolkit.UI.Views.Expander
            {
                Header = expanderHeader,
                Content = new StackLayout
                {
                    Padding = new Thickness(10, 0, 10, 10),
                    Children = { countryCombo, buttonsGrid }
                }
            };
            countryExpander.SetBinding(Xamarin.CommunityToolkit.UI.Views.Expander.IsExpandedProperty, "IsExpanded");
            Grid.SetRow(countryExpander, 0);

            var separator = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["Primary"]
            };
            Grid.SetRow(separator, 1);

            // Date range
            var startDateLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            startDateLabel.SetBinding(Label.TextProperty, Translate("StartDate"));

            var startDateEdit = CreateDateEdit("StartDate", 1);

            var endDateLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            endDateLabel.SetBinding(Label.TextProperty, Translate("EndDate"));
            Grid.SetColumn(endDateLabel, 3);

            var endDateEdit = CreateDateEdit("EndDate", 4);

            var datesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                RowDefinitions = { new RowDefinition { Height = new GridLength(22) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(4) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                ColumnSpacing = 2,
                Children = { startDateLabel, startDateEdit, endDateLabel, endDateEdit }
            };

            // Reports list
            var reportsList = new CollectionView
            {
                ItemTemplate = new DataTemplate(new ReportItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate)
            };
            reportsList.SetBinding(ItemsView.ItemsSourceProperty, "ReportsToDisplay");

            // Footer
            var reportsCountLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["Secondary"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontSize = (double)Application.Current.Resources["fontBoxes"]
            };
            reportsCountLabel.SetBinding(Label.TextProperty, "ReportsCount");

            var footerNewButton = CreateNewReportButton();
            Grid.SetColumn(footerNewButton, 1);

            var footerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(10, 0, 10, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                Margin = new Thickness(0, -2.5, 0, 0),
                Children = { reportsCountLabel, footerNewButton }
            };

            var reportsPanel = new StackLayout
            {
                Children = { datesGrid, reportsList, footerGrid }
            };
            reportsPanel.SetBinding(VisualElement.OpacityProperty, "PageOpacity");
            reportsPanel.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            reportsPanel.SetBinding(VisualElement.IsEnabledProperty, "ExpanderTitleVisible");
            Grid.SetRow(reportsPanel, 2);

            var mainGrid = new Grid
            {
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1) },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children = { countryExpander, separator, reportsPanel }
            };

            // Empty state
            var noReportsLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = (Color)Application.Current.Resources["TextBoxsColor"]
            };
            noReportsLabel.SetBinding(Label.TextProperty, Translate("NoRecordsToShow"));
            noReportsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsNoReportsVisible");

            var bottomNewButton = CreateNewReportButton();

            Content = new StackLayout
            {
                Children = { impersonateFrame, mainGrid, noReportsLabel, bottomNewButton }
            };
        }

        /// <summary>
        /// Each date box shares the "FormatDate" display format. For example, ("StartDate", 1)
        /// lands in column 1, beside its label in column 0.
        /// </summary>
        private static DateEdit CreateDateEdit(string datePath, int column)
        {
            var dateEdit = new DateEdit
            {
                TextColor = Color.Gray,
                TextFontSize = 15,
                BoxHeight = 22,
                IsDateIconVisible = false,
                BorderColor = Color.LightGray,
                FocusedBorderColor = Color.LightGray
            };
            dateEdit.SetBinding(DateEdit.DisplayFormatProperty, "FormatDate");
            dateEdit.SetBinding(DateEdit.DateProperty, datePath);
            Grid.SetColumn(dateEdit, column);
            return dateEdit;
        }

        private static Button CreateNewReportButton()
        {
            var button = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                ImageSource = "ic_action_add"
            };
            button.SetBinding(Button.TextProperty, Translate("New"));
            button.SetBinding(Button.CommandProperty, "NewReportButton");
            return button;
        }

        /// <summary>
        /// Calls ProvideValue with no service provider so the translation markup extension can be
        /// used from code as a plain binding.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
