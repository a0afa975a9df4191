/*
 * Builds the reports page's layout in code: an impersonation banner, a start/end date row, a
 * currency picker with a count badge and total, a scrollable report list, an empty-state label,
 * and a footer with New and Cancel buttons. Visibility of each section follows bound flags such as
 * IsReady, HaveReports, NoReports and LongPressActive. Text comes from translation bindings, and
 * colours and sizes come from app resources.
 */
using Acr.UserDialogs;
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels;
using GEOS.ViewModels.HRM.Expenses.Reports;
using Rg.Plugins.Popup.Extensions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class ReportsManager : ContentPage
    {
        /// <summary>
        /// Each item template loader gets its parentValues array, holding the template and its
        /// containers up to this page, before the template is assigned.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(Page.TitleProperty, Translate("Reports"));
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                IconOverride = Device.RuntimePlatform == Device.iOS ? ImageSource.FromFile("ic_arrow_back_ios") : null
            });

            var headToolbarItem = new ToolbarItem();
            headToolbarItem.SetBinding(MenuItem.IconImageSourceProperty, "IconHeadBar");
            headToolbarItem.SetBinding(MenuItem.CommandProperty, "HeadButtonAction");
            ToolbarItems.Add(headToolbarItem);

            var rootLayout = new StackLayout();

            // Impersonation banner
            var impersonateFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#00509F"),
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, -10)
            };
            impersonateFrame.SetBinding(VisualElement.IsVisibleProperty, "IsImpersonate");

            var impersonateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(-15)
            };
            impersonateLayout.Children.Add(new Label
            {
                TextColor = Color.White,
                Text = "Impersonate:",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            });
            var impersonateUserLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 14
            };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");
            impersonateLayout.Children.Add(impersonateUserLabel);
            impersonateFrame.Content = impersonateLayout;
            rootLayout.Children.Add(impersonateFrame);

            // Main content
            var contentLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 0)
            };
            contentLayout.SetBinding(VisualElement.IsVisibleProperty, "IsReady");

            var datesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 2.5),
                ColumnSpacing = 2,
                RowDefinitions =
                {
                    new RowDefinition { Height = 22 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = 4 },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var startDateLabel = CreateDateLabel("StartDate");
            datesGrid.Children.Add(startDateLabel);

            var startDateEdit = CreateDateEdit("StartDate");
            Grid.SetColumn(startDateEdit, 1);
            datesGrid.Children.Add(startDateEdit);

            var endDateLabel = CreateDateLabel("EndDate");
            Grid.SetColumn(endDateLabel, 3);
            datesGrid.Children.Add(endDateLabel);

            var endDateEdit = CreateDateEdit("EndDate");
            Grid.SetColumn(endDateEdit, 4);
            datesGrid.Children.Add(endDateEdit);

            contentLayout.Children.Add(datesGrid);

            var reportsLayout = new StackLayout();
            reportsLayout.SetBinding(VisualElement.IsVisibleProperty, "HaveReports");

            var currencyGrid = new Grid
            {
                Margin = new Thickness(0, -5, 0, 0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = 55 },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 125 },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var currencyComboBox = new ComboBoxEdit
            {
                ApplyItemTemplateToSelectedItem = true,
                DisplayMember = "0",
                BoxHeight = 42
            };
            currencyComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, "CurrenciesList");
            Grid.SetColumn(currencyComboBox, 0);
            currencyComboBox.SetBinding(EditBase.LabelTextProperty, Translate("Currency"));
            currencyComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, "CurrSelected");
            var currencyTemplateLoader = new CurrencyItemTemplate { root = this };
            var currencyTemplate = new DataTemplate(currencyTemplateLoader.LoadDataTemplate);
            currencyTemplateLoader.parentValues = new object[] { currencyTemplate, currencyComboBox, currencyGrid, reportsLayout, contentLayout, rootLayout, this };
            currencyComboBox.ItemTemplate = currencyTemplate;
            currencyGrid.Children.Add(currencyComboBox);

            var currencyCountGrid = new Grid
            {
                Margin = new Thickness(0, 12.5, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25
            };
            Grid.SetColumn(currencyCountGrid, 1);
            currencyCountGrid.SetBinding(VisualElement.IsVisibleProperty, "MoreThanOneCurrency");
            currencyCountGrid.Children.Add(new BoxView
            {
                BackgroundColor = (Color)AppResource("Primary"),
                CornerRadius = 12.5
            });
            var currencyCountLabel = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 11
            };
            currencyCountLabel.SetBinding(Label.TextProperty, "NumberCurrencys");
            currencyCountGrid.Children.Add(currencyCountLabel);
            currencyGrid.Children.Add(currencyCountGrid);

            var totalLabel = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(0, 8.5, 0, 0),
                TextColor = (Color)AppResource("Primary"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            totalLabel.SetBinding(Label.TextProperty, "TotalAll");
            Grid.SetColumn(totalLabel, 2);
            Grid.SetRowSpan(totalLabel, 2);
            currencyGrid.Children.Add(totalLabel);

            reportsLayout.Children.Add(currencyGrid);

            var selectAllLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, -2.5, 0, -5)
            };
            selectAllLayout.SetBinding(VisualElement.IsVisibleProperty, "LongPressActive");
            var selectAllCheckBox = new CheckBox
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(-5, 0, -8, 0)
            };
            selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, "SelectAll");
            selectAllLayout.Children.Add(selectAllCheckBox);
            var selectAllLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double)AppResource("fontBoxes"),
                TextColor = (Color)AppResource("Primary"),
                FontAttributes = FontAttributes.Bold
            };
            selectAllLabel.SetBinding(Label.TextProperty, Translate("SelectALL"));
            selectAllLayout.Children.Add(selectAllLabel);
            reportsLayout.Children.Add(selectAllLayout);

            reportsLayout.Children.Add(new BoxView
            {
                CornerRadius = 10,
                BackgroundColor = (Color)AppResource("Primary"),
                HeightRequest = 0.5
            });

            var reportsScrollView = new ScrollView();
            var reportsList = new StackLayout();
            reportsList.SetBinding(BindableLayout.ItemsSourceProperty, "ReportsToDisplay");
            var reportTemplateLoader = new ReportItemTemplate { root = this };
            var reportTemplate = new DataTemplate(reportTemplateLoader.LoadDataTemplate);
            reportTemplateLoader.parentValues = new object[] { reportTemplate, reportsList, reportsScrollView, reportsLayout, contentLayout, rootLayout, this };
            BindableLayout.SetItemTemplate(reportsList, reportTemplate);
            reportsScrollView.Content = reportsList;
            reportsLayout.Children.Add(reportsScrollView);

            contentLayout.Children.Add(reportsLayout);
            rootLayout.Children.Add(contentLayout);

            // Empty state
            var noReportsLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0),
                TextColor = (Color)AppResource("TextBoxsColor")
            };
            noReportsLabel.SetBinding(Label.TextProperty, Translate("NoReports"));
            noReportsLabel.SetBinding(VisualElement.IsVisibleProperty, "NoReports");
            rootLayout.Children.Add(noReportsLabel);

            // Footer
            var footerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(10, 0, 10, 5),
                Margin = new Thickness(0, -2.5, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            footerGrid.SetBinding(VisualElement.IsVisibleProperty, "IsReady");

            var reportsCountLabel = new Label
            {
                TextColor = (Color)AppResource("Secondary"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontSize = (double)AppResource("fontBoxes")
            };
            reportsCountLabel.SetBinding(Label.TextProperty, "ReportsCount");
            reportsCountLabel.SetBinding(VisualElement.IsVisibleProperty, "HaveReports");
            footerGrid.Children.Add(reportsCountLabel);

            var newButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                ImageSource = "ic_action_add"
            };
            newButton.SetBinding(Button.TextProperty, Translate("New"));
            newButton.SetBinding(VisualElement.IsVisibleProperty, "ButtonNewVisible");
            newButton.SetBinding(Button.CommandProperty, "NewReport");
            Grid.SetColumn(newButton, 1);
            footerGrid.Children.Add(newButton);

            var cancelButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 130
            };
            cancelButton.SetBinding(Button.TextProperty, Translate("Cancel"));
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, "LongPressActive");
            cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
            Grid.SetColumn(cancelButton, 1);
            footerGrid.Children.Add(cancelButton);

            rootLayout.Children.Add(footerGrid);

            Content = rootLayout;
        }

        private static Label CreateDateLabel(string textKey)
        {
            var label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            label.SetBinding(Label.TextProperty, Translate(textKey));
            return label;
        }

        private static DateEdit CreateDateEdit(string datePath)
        {
            var dateEdit = new DateEdit
            {
                TextColor = Color.Gray,
                TextFontSize = 15,
                BoxHeight = 22,
                IsDateIconVisible = false,
                BorderColor = Color.LightGray,
                FocusedBorderColor = Color.LightGray,
                ErrorColor = Color.Red,
                IsErrorIconVisible = false
            };
            dateEdit.SetBinding(DateEdit.DisplayFormatProperty, "FormatDate");
            dateEdit.SetBinding(DateEdit.DateProperty, datePath);
            // Both date editors bind to the same ErrorDates flag, so they show an error together.
            dateEdit.SetBinding(EditBase.HasErrorProperty, "ErrorDates");
            return dateEdit;
        }

        private static BindingBase Translate(string key)
        {
            // The service provider passed is null; the extension returns a binding for the key.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static object AppResource(string key)
        {
            // The callers cast this result, so each key must hold a value of the type they expect.
            return Application.Current.Resources[key];
        }
    }
}
