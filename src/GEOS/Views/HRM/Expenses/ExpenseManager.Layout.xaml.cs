/*
 * Builds the expenses page's view tree in code: a toolbar, an impersonation banner, a date range
 * row, a currency picker with a total, a selectable expense list and action buttons. Controls get
 * their data and commands through bindings to property names on the binding context, so this code
 * reads no values itself. Sections show or hide on bound flags such as IsReady,
 * VisibleHaveExpenses and VisibleNoExpenses. Helper methods build the date controls, the
 * translated text bindings and the resource lookups.
 */
using Xamarin.Forms;
using ComboBoxEdit = DevExpress.XamarinForms.Editors.ComboBoxEdit;
using DateEdit = DevExpress.XamarinForms.Editors.DateEdit;
using EditBase = DevExpress.XamarinForms.Editors.EditBase;
using ItemsEditBase = DevExpress.XamarinForms.Editors.ItemsEditBase;
using DXCollectionView = DevExpress.XamarinForms.CollectionView.DXCollectionView;
using TranslateExtension = Xamarin.CommunityToolkit.Extensions.TranslateExtension;

namespace GEOS.Views.HRM.Expenses {
    public partial class ExpenseManager : ContentPage {

        /// <summary>
        /// Children are assembled into rootLayout, which becomes Content only in the last step.
        /// Columns given to the date helpers must fit the five-column dates grid, where column 2 is
        /// a 4-unit gap.
        /// </summary>
        private void InitializeComponent() {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetBinding(Page.TitleProperty, Translate("Expenses"));

            var backButtonBehavior = new BackButtonBehavior();
            backButtonBehavior.IconOverride = Device.RuntimePlatform == Device.iOS ? (ImageSource)"ic_arrow_back_ios" : null;
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            var headToolbarItem = new ToolbarItem();
            headToolbarItem.SetBinding(MenuItem.IconImageSourceProperty, "IconHeadBar");
            headToolbarItem.SetBinding(MenuItem.CommandProperty, "HeadButtonAction");
            ToolbarItems.Add(headToolbarItem);

            var reportToolbarItem = new ToolbarItem { IconImageSource = "sendReport.png" };
            reportToolbarItem.SetBinding(MenuItem.CommandProperty, "OpenReport");
            ToolbarItems.Add(reportToolbarItem);

            var rootLayout = new StackLayout();

            var impersonateFrame = new Frame {
                BackgroundColor = Color.FromRgb(0, 80, 159),
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, -10)
            };
            impersonateFrame.SetBinding(VisualElement.IsVisibleProperty, "IsImpersonate");
            var impersonateLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(-15)
            };
            impersonateLayout.Children.Add(new Label {
                TextColor = Color.White,
                Text = "Impersonate:",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            });
            var impersonateUserLabel = new Label { TextColor = Color.White, FontSize = 14 };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");
            impersonateLayout.Children.Add(impersonateUserLabel);
            impersonateFrame.Content = impersonateLayout;
            rootLayout.Children.Add(impersonateFrame);

            var contentLayout = new StackLayout { Padding = new Thickness(10, 10, 10, 5) };

            var readyLayout = new StackLayout();
            readyLayout.SetBinding(VisualElement.IsVisibleProperty, "IsReady");

            var datesGrid = new Grid {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 2.5),
                RowDefinitions = new RowDefinitionCollection {
                    new RowDefinition { Height = 22 }
                },
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = 4 },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                ColumnSpacing = 2
            };
            datesGrid.Children.Add(CreateDateLabel("StartDate", 0));
            datesGrid.Children.Add(CreateDateEdit("StartDate", 1));
            datesGrid.Children.Add(CreateDateLabel("EndDate", 3));
            datesGrid.Children.Add(CreateDateEdit("EndDate", 4));
            readyLayout.Children.Add(datesGrid);

            var expensesLayout = new StackLayout();
            expensesLayout.SetBinding(VisualElement.IsVisibleProperty, "VisibleHaveExpenses");

            var totalsGrid = new Grid {
                Margin = new Thickness(0, -5, 0, 0),
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection {
                    new RowDefinition { Height = 55 },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = 125 },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var currencyComboBox = new ComboBoxEdit();
            currencyComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, "CurrenciesList");
            Grid.SetColumn(currencyComboBox, 0);
            currencyComboBox.SetValue(ComboBoxEdit.ApplyItemTemplateToSelectedItemProperty, true);
            currencyComboBox.SetValue(ItemsEditBase.DisplayMemberProperty, "0");
            currencyComboBox.SetBinding(EditBase.LabelTextProperty, Translate("Currency"));
            currencyComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, "CurrSelected");
            currencyComboBox.SetValue(EditBase.BoxHeightProperty, 42d);
            currencyComboBox.SetValue(ItemsEditBase.ItemTemplateProperty, new DataTemplate(new CurrencyItemTemplate().LoadDataTemplate));
            totalsGrid.Children.Add(currencyComboBox);

            var currencyCountGrid = new Grid {
                Margin = new Thickness(0, 12.5, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25
            };
            Grid.SetColumn(currencyCountGrid, 1);
            currencyCountGrid.SetBinding(VisualElement.IsVisibleProperty, "MoreThanOneCurrency");
            var currencyCountCircle = new BoxView {
                BackgroundColor = (Color)FindStaticResource("Primary"),
                CornerRadius = new CornerRadius(12.5)
            };
            currencyCountGrid.Children.Add(currencyCountCircle);
            var currencyCountLabel = new Label {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 11
            };
            currencyCountLabel.SetBinding(Label.TextProperty, "NumberCurrencys");
            currencyCountGrid.Children.Add(currencyCountLabel);
            totalsGrid.Children.Add(currencyCountGrid);

            var totalLabel = new Label {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(0, 8.5, 0, 0),
                TextColor = (Color)FindStaticResource("Primary"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            totalLabel.SetBinding(Label.TextProperty, "TotalString");
            Grid.SetColumn(totalLabel, 2);
            Grid.SetRowSpan(totalLabel, 2);
            totalsGrid.Children.Add(totalLabel);
            expensesLayout.Children.Add(totalsGrid);

            var selectAllLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, -2.5, 0, -5)
            };
            selectAllLayout.SetBinding(VisualElement.IsVisibleProperty, "LongPressActive");
            var selectAllCheckBox = new CheckBox {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(-5, 0, -8, 0)
            };
            selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, "SelectAll");
            selectAllLayout.Children.Add(selectAllCheckBox);
            var selectAllLabel = new Label {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double)FindStaticResource("fontBoxes"),
                TextColor = (Color)FindStaticResource("Primary"),
                FontAttributes = FontAttributes.Bold
            };
            selectAllLabel.SetBinding(Label.TextProperty, Translate("SelectALL"));
            selectAllLayout.Children.Add(selectAllLabel);
            expensesLayout.Children.Add(selectAllLayout);

            var separator = new BoxView {
                CornerRadius = new CornerRadius(10),
                BackgroundColor = (Color)FindStaticResource("Primary"),
                HeightRequest = 0.5
            };
            expensesLayout.Children.Add(separator);

            var expensesCollectionView = new DXCollectionView();
            expensesCollectionView.SetBinding(DXCollectionView.ItemsSourceProperty, "ExpensesToDisplay");
            expensesCollectionView.SetValue(DXCollectionView.IsLoadMoreEnabledProperty, true);
            expensesCollectionView.SetValue(DXCollectionView.IndicatorColorProperty, (Color)FindStaticResource("Primary"));
            expensesCollectionView.SetValue(DXCollectionView.ItemTemplateProperty, new DataTemplate(new ExpenseItemTemplate().LoadDataTemplate));
            expensesLayout.Children.Add(expensesCollectionView);

            readyLayout.Children.Add(expensesLayout);
            contentLayout.Children.Add(readyLayout);

            var buttonsGrid = new Grid {
                VerticalOptions = LayoutOptions.EndAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = new RowDefinitionCollection {
                    new RowDefinition { Height = GridLength.Auto }
                },
                Margin = new Thickness(0, -2.5, 0, 0)
            };
            buttonsGrid.SetBinding(VisualElement.IsVisibleProperty, "IsReady");

            var expensesCountLabel = new Label {
                TextColor = (Color)FindStaticResource("Secondary"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontSize = (double)FindStaticResource("fontBoxes")
            };
            expensesCountLabel.SetBinding(Label.TextProperty, "ExpensesCount");
            expensesCountLabel.SetBinding(VisualElement.IsVisibleProperty, "VisibleHaveExpenses");
            buttonsGrid.Children.Add(expensesCountLabel);

            var newButton = new Button {
                HorizontalOptions = LayoutOptions.Center,
                ImageSource = "ic_action_add"
            };
            newButton.SetBinding(Button.TextProperty, Translate("New"));
            newButton.SetBinding(VisualElement.IsVisibleProperty, "ButtonNewVisible");
            newButton.SetBinding(Button.CommandProperty, "NewExpense");
            Grid.SetColumn(newButton, 1);
            buttonsGrid.Children.Add(newButton);

            var cancelButton = new Button {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 130
            };
            cancelButton.SetBinding(Button.TextProperty, Translate("Cancel"));
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, "LongPressActive");
            cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
            Grid.SetColumn(cancelButton, 1);
            buttonsGrid.Children.Add(cancelButton);

            contentLayout.Children.Add(buttonsGrid);
            rootLayout.Children.Add(contentLayout);

            var noExpensesLabel = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = (Color)FindStaticResource("TextBoxsColor")
            };
            noExpensesLabel.SetBinding(Label.TextProperty, Translate("NoExpenses"));
            noExpensesLabel.SetBinding(VisualElement.IsVisibleProperty, "VisibleNoExpenses");
            rootLayout.Children.Add(noExpensesLabel);

            var newEmptyButton = new Button {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = (Color)FindStaticResource("Primary"),
                ImageSource = "ic_action_add",
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 5)
            };
            newEmptyButton.SetBinding(Button.TextProperty, Translate("New"));
            newEmptyButton.SetBinding(VisualElement.IsVisibleProperty, "VisibleNoExpenses");
            newEmptyButton.SetBinding(Button.CommandProperty, "NewExpense");
            rootLayout.Children.Add(newEmptyButton);

            Content = rootLayout;
        }

        private static Label CreateDateLabel(string textKey, int column) {
            var label = new Label {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            // Text comes from a translation binding for the key, not from fixed text.
            label.SetBinding(Label.TextProperty, Translate(textKey));
            Grid.SetColumn(label, column);
            return label;
        }

        private static DateEdit CreateDateEdit(string datePath, int column) {
            var dateEdit = new DateEdit();
            dateEdit.SetBinding(DateEdit.DisplayFormatProperty, "FormatDate");
            dateEdit.SetBinding(DateEdit.DateProperty, datePath);
            dateEdit.SetValue(EditBase.TextColorProperty, Color.Gray);
            dateEdit.SetValue(EditBase.TextFontSizeProperty, 15d);
            Grid.SetColumn(dateEdit, column);
            dateEdit.SetValue(EditBase.BoxHeightProperty, 22d);
            dateEdit.SetValue(DateEdit.IsDateIconVisibleProperty, false);
            dateEdit.SetValue(EditBase.BorderColorProperty, Color.LightGray);
            dateEdit.SetValue(EditBase.FocusedBorderColorProperty, Color.LightGray);
            // Both date editors bind to the same ErrorDates flag, so one bad range marks start and
            // end red together.
            dateEdit.SetBinding(EditBase.HasErrorProperty, "ErrorDates");
            dateEdit.SetValue(EditBase.ErrorColorProperty, Color.Red);
            dateEdit.SetValue(EditBase.IsErrorIconVisibleProperty, false);
            return dateEdit;
        }

        private static BindingBase Translate(string textKey) {
            // The cast picks the generic markup interface so ProvideValue returns a BindingBase;
            // null is passed as the service provider.
            return ((Xamarin.Forms.Xaml.IMarkupExtension<BindingBase>)new TranslateExtension { Text = textKey }).ProvideValue(null);
        }

        /// <summary>
        /// Page resources take precedence over application resources; a key found in neither makes
        /// the application dictionary indexer throw.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
