/*
 * Builds the services manager page's visual tree in code and binds every control by property path
 * to a ServicesManagerViewModel. The constructor loads the XAML, assembles the layout, then
 * assigns the view model as BindingContext, which the path-only bindings resolve against. A side
 * drawer holds the filter combo boxes with clear and apply commands, while the main area shows an
 * impersonation label and an expandable country picker with a search bar. A busy indicator shares
 * the root grid with the drawer, and any failure during construction is caught and reported
 * through InsertError.
 */
namespace GEOS.Views.TSM.Services
{
    using System;
    using System.Reflection;
    using System.Threading.Tasks;
    using DevExpress.XamarinForms.Editors;
    using DevExpress.XamarinForms.Navigation;
    using GEOS.Helpers;
    using GEOS.Interfaces;
    using GEOS.Models;
    using GEOS.Services;
    using GEOS.ViewModels.TSM.Services;
    using Rg.Plugins.Popup.Extensions;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Xamarin.Forms.Xaml;
    using ZXing.Net.Mobile.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\TSM\\Services\\ServicesManager.xaml")]
    public partial class ServicesManager : ContentPage
    {
        /// <summary>
        /// Obj must be a UIElements instance, because the view model constructor receives it
        /// through a direct cast that throws InvalidCastException for any other type.
        /// </summary>
        public ServicesManager(object Obj)
        {
            try
            {
                InitializeComponent();
                // BuildLayout assigns Content, so whatever content InitializeComponent loaded is
                // replaced by the code-built tree.
                BuildLayout();
                // The bindings made in BuildLayout name only paths, so they have no source until
                // this context is assigned. If anything above throws, this line is skipped and the
                // page has no view model.
                BindingContext = new ServicesManagerViewModel(Navigation, (UIElements)Obj);
                On<iOS>().SetUseSafeArea(true);
            }
            catch (Exception ex)
            {
                // DeclaringType is null for a top-level class, so the page's own type supplies
                // the name in that case.
                var PageName = $"{(this.GetType().DeclaringType ?? this.GetType()).Name}.xaml.cs";

                // Task.Run moves the async insert onto the thread pool, and .Result blocks the
                // constructor until it finishes. The line number is read by reflection from a
                // non-public LineNumber property declared on the exception's own type. When there
                // is no such property, the null-conditional calls yield null.
                var task = Task.Run(async () => await new InsertError().InsertErrorToDb(new ErrorModel()
                {
                    userid = CurrentState.UserID,
                    servicecode = CurrentState.ServiceCode,
                    rowreference = "",
                    loginheaderid = CurrentState.LoginHeaderID,
                    error = ex.Message,
                    page = PageName,
                    method = "ServicesManager",
                    line = Global.CheckIsNULL(ex.GetType().GetProperty("LineNumber", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetValue(ex, null))?.ToString(),
                    device = DeviceInfo.Platform.ToString(),
                    osversion = DeviceInfo.VersionString,
                })).Result;
            }
        }

        private void BuildLayout()
        {
            var clearFiltersButton = new Button();
            clearFiltersButton.SetBinding(Button.CommandProperty, "ClearFilters");

            // Each combo box's list and selection come from the named view model properties.
            var statusEdit = CreateComboBox("StatusList", "SelectedStatus");
            var customerEdit = CreateComboBox("CustomersList", "SelectedCustomer");

            var companyEdit = CreateComboBox("CompaniesList", "SelectedCompany");
            // The company and customer-country pickers can also be disabled by the view model.
            companyEdit.SetBinding(VisualElement.IsEnabledProperty, "CompanyEnabled");

            var customerCountryEdit = CreateComboBox("CustomerCountriesList", "SelectedCustomerCountry");
            customerCountryEdit.SetBinding(VisualElement.IsEnabledProperty, "CustomerCountryEnabled");

            var jobTypeEdit = CreateComboBox("JobTypesList", "SelectedJobType");

            var applyFilterButton = new Button();
            applyFilterButton.SetBinding(Button.CommandProperty, "ApplyFilter");

            // Children are stacked top to bottom in this order inside the drawer.
            var filterPanel = new StackLayout
            {
                Children =
                {
                    clearFiltersButton,
                    statusEdit,
                    customerEdit,
                    companyEdit,
                    customerCountryEdit,
                    jobTypeEdit,
                    applyFilterButton,
                },
            };

            var impersonateLabel = new Label();
            impersonateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsImpersonate");
            impersonateLabel.SetBinding(Label.TextProperty, "ImpersonateUser");

            var countryImage = new Image();
            countryImage.SetBinding(Image.SourceProperty, "CurrentCountry.ImagePath");

            var countryName = new Label();
            countryName.SetBinding(Label.TextProperty, "CurrentCountry.Namel18N");

            var expanderTitle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { countryImage, countryName },
            };
            expanderTitle.SetBinding(VisualElement.IsVisibleProperty, "ExpanderTitleVisible");

            // Single selection pushes the tapped country into SelectedCountry.
            var countriesList = new CollectionView { SelectionMode = SelectionMode.Single };
            countriesList.SetBinding(ItemsView.ItemsSourceProperty, "CountriesList_ToSearch");
            countriesList.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedCountry");

            var cancelButton = new Button();
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, "CancelBtnVisible");
            cancelButton.SetBinding(Button.CommandProperty, "CancelButton");

            // searchBar is stored in a field rather than a local, so other members of the class
            // can reach it. It shares CancelBtnVisible with the cancel button, so the two appear
            // and hide together.
            searchBar = new SearchBar();
            searchBar.SetBinding(VisualElement.IsVisibleProperty, "CancelBtnVisible");
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCountry");

            var initialButton = new Button();
            initialButton.SetBinding(VisualElement.IsVisibleProperty, "InitialBtnVisible");
            // The initial button and the search bar's submit both run SearchCountry.
            initialButton.SetBinding(Button.CommandProperty, "SearchCountry");

            var expander = new Xamarin.CommunityToolkit.UI.Views.Expander
            {
                Header = expanderTitle,
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { searchBar, cancelButton, initialButton },
                        },
                        countriesList,
                    },
                },
            };
            expander.SetBinding(Xamarin.CommunityToolkit.UI.Views.Expander.IsExpandedProperty, "IsExpanded");

            var mainPanel = new StackLayout
            {
                Children = { impersonateLabel, expander },
            };

            drawer = new DrawerView
            {
                DrawerContent = filterPanel,
                MainContent = mainPanel,
            };
            // PageOpacity lets the view model dim the whole drawer, both panels included.
            drawer.SetBinding(VisualElement.OpacityProperty, "PageOpacity");

            // IsRunning is fixed at true, so only the IsVisible binding decides whether the
            // spinner shows. The path resolves against the view model, not the page's own
            // IsVisible.
            var busyIndicator = new ActivityIndicator { IsRunning = true };
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

            // With no rows or columns defined, both children occupy the same cell, and the
            // indicator, added last, draws over the drawer.
            Content = new Grid
            {
                Children = { drawer, busyIndicator },
            };
        }

        /// <summary>
        /// The selection binding is TwoWay so a user's pick is written back to the view model
        /// property named by selectedPath.
        /// </summary>
        private static ComboBoxEdit CreateComboBox(string itemsPath, string selectedPath)
        {
            var comboBox = new ComboBoxEdit();
            comboBox.SetBinding(ComboBoxEdit.ItemsSourceProperty, itemsPath);
            comboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, selectedPath, BindingMode.TwoWay);
            return comboBox;
        }
    }
}
