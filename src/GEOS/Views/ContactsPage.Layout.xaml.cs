/*
 * Builds the contacts page in code. A right-side drawer holds a Clear link and company, job title,
 * department and location pickers bound to view-model lists and selections. The main content shows
 * filter balloons, a search bar, the employee list and a count label. Apply runs the view model's
 * ApplyFilter command and also closes the drawer through CloseFilterDrawer.
 */
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Grid;
using DevExpress.XamarinForms.Navigation;
using GEOS.Models;
using GEOS.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    public partial class ContactsPage : ContentPage
    {
        private DrawerView drawer;
        private SearchBar searchBar;

        private void InitializeComponent()
        {
            SetBinding(TitleProperty, Translate("Contacts"));

            // Filter drawer content.
            var filterLayout = new StackLayout
            {
                Padding = new Thickness(15, 10, 15, 10)
            };

            var clearLabel = new Label
            {
                TextColor = (Color)GetResource("Secondary"),
                HorizontalOptions = LayoutOptions.End,
                FontSize = (double)GetResource("fontBoxes"),
                Margin = new Thickness(0, 0, 0, -5)
            };
            clearLabel.SetBinding(Label.TextProperty, Translate("Clear"));
            TouchEffect.SetPressedOpacity(clearLabel, 0.2);
            var clearTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            clearTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClearFilters"));
            clearLabel.GestureRecognizers.Add(clearTap);
            filterLayout.Children.Add(clearLabel);

            var companyComboBox = new ComboBoxEdit
            {
                DisplayMember = "Abbreviation",
                ApplyItemTemplateToSelectedItem = true,
                ItemTemplate = new DataTemplate(CreateCompanyItem)
            };
            companyComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("CompaniesList"));
            companyComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("SelectedCompany"));
            companyComboBox.SetBinding(EditBase.LabelTextProperty, Translate("Organization"));
            filterLayout.Children.Add(companyComboBox);

            var jobTitleComboBox = new ComboBoxEdit
            {
                IsFilterEnabled = true,
                FilterMode = FilterMode.Contains,
                DisplayMember = "Namel18N",
                ItemTemplate = new DataTemplate(CreateJobTitleItem)
            };
            jobTitleComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("JobTitlesList"));
            jobTitleComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("SelectedJobTitle"));
            jobTitleComboBox.SetBinding(EditBase.LabelTextProperty, Translate("JobTitle"));
            filterLayout.Children.Add(jobTitleComboBox);

            var departmentComboBox = new ComboBoxEdit
            {
                DisplayMember = "Namel18N",
                ItemTemplate = new DataTemplate(CreateDepartmentItem)
            };
            departmentComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("DepartmentsList"));
            departmentComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("SelectedDepartment"));
            departmentComboBox.SetBinding(EditBase.LabelTextProperty, Translate("Department"));
            filterLayout.Children.Add(departmentComboBox);

            var locationComboBox = new ComboBoxEdit
            {
                DisplayMember = "Abbreviation",
                ApplyItemTemplateToSelectedItem = true,
                ItemTemplate = new DataTemplate(CreateLocationItem)
            };
            locationComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("LocationsByCompaniesList"));
            locationComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("SelectedLocation"));
            locationComboBox.SetBinding(EditBase.LabelTextProperty, Translate("Location"));
            filterLayout.Children.Add(locationComboBox);

            var applyFilterButton = new Button
            {
                Margin = new Thickness(0, 20, 0, 10)
            };
            applyFilterButton.SetBinding(Button.TextProperty, Translate("ApplyFilter"));
            applyFilterButton.SetBinding(Button.CommandProperty, new Binding("ApplyFilter"));
            applyFilterButton.Clicked += CloseFilterDrawer;
            filterLayout.Children.Add(applyFilterButton);

            // Main content.
            var mainLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 0)
            };

            var filtersContainer = new StackLayout
            {
                Margin = new Thickness(7.5, 0, 5, 0)
            };
            var filtersFlexLayout = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start
            };
            filtersFlexLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FiltersList"));
            BindableLayout.SetItemTemplate(filtersFlexLayout, new DataTemplate(CreateFilterItem));
            filtersContainer.Children.Add(filtersFlexLayout);
            mainLayout.Children.Add(filtersContainer);

            var listLayout = new StackLayout
            {
                Margin = new Thickness(0, -5, 0, 0)
            };
            searchBar = new SearchBar
            {
                HeightRequest = 50
            };
            searchBar.SetBinding(SearchBar.PlaceholderProperty, Translate("SearchName"));
            searchBar.TextChanged += SearchBar_TextChanged;
            listLayout.Children.Add(searchBar);

            var employeesCollectionView = new DXCollectionView
            {
                ItemTemplate = new DataTemplate(CreateEmployeeItem)
            };
            employeesCollectionView.SetBinding(DXCollectionView.ItemsSourceProperty, new Binding("EmployeesToDisplay"));
            listLayout.Children.Add(employeesCollectionView);
            mainLayout.Children.Add(listLayout);

            var employeesCountLabel = new Label
            {
                TextColor = (Color)GetResource("Secondary"),
                Margin = new Thickness(10, -7.5, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontSize = (double)GetResource("fontBoxes")
            };
            employeesCountLabel.SetBinding(Label.TextProperty, new Binding("EmployeesCount"));
            mainLayout.Children.Add(employeesCountLabel);

            drawer = new DrawerView
            {
                DrawerPosition = Position.Right,
                DrawerBehavior = DrawerBehavior.SlideOnTop,
                ScrimColor = Color.FromHex("#80000000"),
                IsDrawerShadowVisible = true,
                DrawerShadowHeight = 3,
                DrawerShadowRadius = 10,
                IsDrawerOpened = false,
                DrawerContent = filterLayout,
                MainContent = mainLayout
            };

            Content = drawer;
        }

        /// <summary>
        /// Builds each translated text binding by calling TranslateExtension directly with a null
        /// service provider.
        /// </summary>
        private static BindingBase Translate(string key) => ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);

        /// <summary>
        /// Reads app-wide resources by key; the caller casts the result to Color or double.
        /// </summary>
        private static object GetResource(string key) => Application.Current.Resources[key];

        // Row builders of the lists above, from the row templates of the other pieces.
        private object CreateCompanyItem() => CreateCompanyItemTemplate().CreateContent();

        private object CreateJobTitleItem() => new EnumeratedItemTemplate().LoadDataTemplate();

        private object CreateDepartmentItem() => new EnumeratedItemTemplate().LoadDataTemplate();

        private object CreateLocationItem() => new CountryItemTemplate().LoadDataTemplate();

        private object CreateFilterItem() => new FilterBallonTemplate { root = this }.LoadDataTemplate();

        private object CreateEmployeeItem() => new EmployeeItemTemplate().LoadDataTemplate();
    }
}
