using System;
using System.Transactions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.Editors;
using static NORBEMEX.ViewModels.CRM.Contacts.ContactsManagerViewModel;
using NORBEMEX.ViewModels.CRM.Contacts;
using Microsoft.AppCenter.Crashes;
using ContactsCapabilities;
using DevExpress.XamarinForms.Grid;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using NORBEMEX.Services;
using NORBEMEX.Models;
using System.Linq;
using NORBEMEX.Views.CRM.TasksActivities;
using NORBEMEX.Views.CRM.Leads;
using NORBEMEX.Views.Admin.Print.UDF;
using NORBEMEX.Services.Common.CustomTabControl;
using DevExpress.XamarinForms.Navigation;
using NORBEMEX.Resources.Locales;
using NORBEMEX.Views.Admin.CRM;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;

namespace NORBEMEX.Views.CRM.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\CRM\\Contacts\\ContactsManager.xaml")]
    public partial class ContactsManager : ContentPage
    {
        /// <summary>
        /// The constructor only builds the UI.
        /// </summary>
        public ContactsManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ProvideValue is called with a null service provider, so TranslateExtension must not
        /// depend on one.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds in code the tree a XAML file would declare. Each item template's loader gets the
        /// template, its owning editor or list and the enclosing layouts, drawer and page. Bindings
        /// resolve against the view model set as BindingContext.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, Translate("Contacts"));

            var backButtonBehavior = new BackButtonBehavior();
            if (Device.RuntimePlatform == Device.iOS)
                backButtonBehavior.IconOverride = "ic_arrow_back_ios";
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            drawer = new DrawerView { StyleId = "drawer" };
            drawer.SetValue(DrawerView.DrawerPositionProperty, DevExpress.XamarinForms.Navigation.Position.Right);
            drawer.SetValue(DrawerView.DrawerBehaviorProperty, DevExpress.XamarinForms.Navigation.DrawerBehavior.SlideOnTop);
            drawer.SetValue(DrawerView.ScrimColorProperty, Color.FromRgba(0, 0, 0, 128));
            drawer.SetValue(DrawerView.IsDrawerShadowVisibleProperty, true);
            drawer.SetValue(DrawerView.DrawerShadowHeightProperty, 3d);
            drawer.SetValue(DrawerView.DrawerShadowRadiusProperty, 10d);
            drawer.SetValue(DrawerView.IsDrawerOpenedProperty, false);

            // Filter drawer
            var filterPanel = new StackLayout { Padding = new Thickness(15, 10, 15, 10) };

            var clearLabel = new Label
            {
                TextColor = (Color)GetResource("Secondary"),
                HorizontalOptions = LayoutOptions.End,
                FontSize = (double)GetResource("fontBoxes"),
                Margin = new Thickness(0, 0, 0, -5)
            };
            clearLabel.SetBinding(Label.TextProperty, Translate("Clear"));
            clearLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.2);
            var clearTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            clearTap.SetBinding(TapGestureRecognizer.CommandProperty, "ClearFilters");
            clearTap.Tapped += ClearSearchBar;
            clearLabel.GestureRecognizers.Add(clearTap);
            filterPanel.Children.Add(clearLabel);

            var groupEdit = new AutoCompleteEdit();
            groupEdit.SetBinding(AutoCompleteEdit.TextProperty, "SelectedGroup");
            groupEdit.SetBinding(EditBase.LabelTextProperty, Translate("Group"));
            groupEdit.SetValue(EditBase.IsEndIconVisibleProperty, false);
            groupEdit.SetValue(AutoCompleteEdit.SubmitIconVisibilityProperty, IconVisibility.Never);
            groupEdit.SetValue(EditBase.IsStartIconVisibleProperty, false);
            groupEdit.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            var groupProvider = new FilteredItemsSourceProvider();
            groupProvider.SetBinding(FilteredItemsSourceProvider.SuggestionsSourceProperty, "GroupList");
            groupProvider.SetValue(FilteredItemsSourceProvider.FilterModeProperty, DevExpress.XamarinForms.Editors.FilterMode.StartsWith);
            groupProvider.SetValue(FilteredItemsSourceProvider.FilterComparisonTypeProperty, StringComparison.CurrentCultureIgnoreCase);
            groupProvider.SetValue(FilteredItemsSourceProvider.FilterMembersProperty, "Namel18N");
            groupEdit.SetValue(AutoCompleteEdit.ItemsSourceProviderProperty, groupProvider);
            var groupLoader = new GroupItemTemplate { root = this };
            var groupTemplate = new DataTemplate(groupLoader.LoadDataTemplate);
            groupLoader.parentValues = new object[] { groupTemplate, groupEdit, filterPanel, drawer, this };
            groupEdit.SetValue(ItemsEditBase.ItemTemplateProperty, groupTemplate);
            filterPanel.Children.Add(groupEdit);

            var regionEdit = new ComboBoxEdit();
            regionEdit.SetBinding(ItemsEditBase.ItemsSourceProperty, "RegionList");
            regionEdit.SetBinding(EditBase.LabelTextProperty, Translate("Region"));
            regionEdit.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            regionEdit.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedRegion");
            var regionLoader = new RegionItemTemplate { root = this };
            var regionTemplate = new DataTemplate(regionLoader.LoadDataTemplate);
            regionLoader.parentValues = new object[] { regionTemplate, regionEdit, filterPanel, drawer, this };
            regionEdit.SetValue(ItemsEditBase.ItemTemplateProperty, regionTemplate);
            filterPanel.Children.Add(regionEdit);

            var countryEdit = new ComboBoxEdit();
            countryEdit.SetBinding(ItemsEditBase.ItemsSourceProperty, "CountriesToDisplay");
            countryEdit.SetValue(ComboBoxEdit.ApplyItemTemplateToSelectedItemProperty, true);
            countryEdit.SetBinding(EditBase.LabelTextProperty, Translate("Country"));
            countryEdit.SetValue(ItemsEditBase.DisplayMemberProperty, "Name");
            countryEdit.SetValue(ComboBoxEdit.IsFilterEnabledProperty, true);
            countryEdit.SetValue(ComboBoxEdit.FilterModeProperty, DevExpress.XamarinForms.Editors.FilterMode.Contains);
            countryEdit.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedCountry");
            var countryLoader = new CountryItemTemplate { root = this };
            var countryTemplate = new DataTemplate(countryLoader.LoadDataTemplate);
            countryLoader.parentValues = new object[] { countryTemplate, countryEdit, filterPanel, drawer, this };
            countryEdit.SetValue(ItemsEditBase.ItemTemplateProperty, countryTemplate);
            filterPanel.Children.Add(countryEdit);

            var departmentEdit = new ComboBoxEdit();
            departmentEdit.SetBinding(ItemsEditBase.ItemsSourceProperty, "DepartmentList");
            departmentEdit.SetBinding(EditBase.LabelTextProperty, Translate("Department"));
            departmentEdit.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            departmentEdit.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedDepartment");
            var departmentLoader = new DepartmentItemTemplate { root = this };
            var departmentTemplate = new DataTemplate(departmentLoader.LoadDataTemplate);
            departmentLoader.parentValues = new object[] { departmentTemplate, departmentEdit, filterPanel, drawer, this };
            departmentEdit.SetValue(ItemsEditBase.ItemTemplateProperty, departmentTemplate);
            filterPanel.Children.Add(departmentEdit);

            var applyButton = new Button { Margin = new Thickness(0, 20, 0, 10) };
            applyButton.SetBinding(Button.TextProperty, Translate("ApplyFilter"));
            applyButton.SetBinding(Button.CommandProperty, "ApplyFilter");
            applyButton.Clicked += CloseFilterDrawer;
            filterPanel.Children.Add(applyButton);

            drawer.SetValue(DrawerView.DrawerContentProperty, filterPanel);

            // Main content
            var mainPanel = new StackLayout { Padding = new Thickness(10, 10, 10, 0) };

            var filtersPanel = new StackLayout { Margin = new Thickness(7.5, 0, 5, -5) };
            var filtersLayout = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start
            };
            filtersLayout.SetBinding(BindableLayout.ItemsSourceProperty, "FiltersList");
            var filterLoader = new FilterItemTemplate { root = this };
            var filterTemplate = new DataTemplate(filterLoader.LoadDataTemplate);
            filterLoader.parentValues = new object[] { filterTemplate, filtersLayout, filtersPanel, mainPanel, drawer, this };
            BindableLayout.SetItemTemplate(filtersLayout, filterTemplate);
            filtersPanel.Children.Add(filtersLayout);
            mainPanel.Children.Add(filtersPanel);

            var listPanel = new StackLayout { Margin = new Thickness(0, -5, 0, 0) };
            listPanel.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

            searchBar = new SearchBar
            {
                StyleId = "searchBar",
                CancelButtonColor = Color.FromRgb(0, 80, 159),
                PlaceholderColor = (Color)GetResource("Primary"),
                TextColor = (Color)GetResource("Primary"),
                FontSize = (double)GetResource("fontBoxes"),
                BackgroundColor = Color.Transparent
            };
            searchBar.SetBinding(SearchBar.PlaceholderProperty, Translate("SearchName"));
            searchBar.TextChanged += SearchBar_TextChanged;
            listPanel.Children.Add(searchBar);

            var customersView = new CollectionView();
            customersView.SetBinding(ItemsView.ItemsSourceProperty, "CustomersToDisplay");
            var customerLoader = new CustomerItemTemplate { root = this };
            var customerTemplate = new DataTemplate(customerLoader.LoadDataTemplate);
            customerLoader.parentValues = new object[] { customerTemplate, customersView, listPanel, mainPanel, drawer, this };
            customersView.ItemTemplate = customerTemplate;
            listPanel.Children.Add(customersView);
            mainPanel.Children.Add(listPanel);

            var countLabel = new Label
            {
                TextColor = (Color)GetResource("Secondary"),
                Margin = new Thickness(10, -7.5, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontSize = (double)GetResource("fontBoxes")
            };
            countLabel.SetBinding(Label.TextProperty, "CustomersCount");
            countLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            mainPanel.Children.Add(countLabel);

            drawer.SetValue(DrawerView.MainContentProperty, mainPanel);
            Content = drawer;
        }
    }
}
