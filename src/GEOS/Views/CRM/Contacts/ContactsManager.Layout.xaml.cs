/*
 * Builds the contacts page in code: a right-side DrawerView whose drawer holds the group, region,
 * country and department filter editors, and whose main content shows filter balloons, a search
 * bar, the customer list and a count label. All data comes from bindings on the view model. Clear
 * and Apply each run a bound command and also raise a page event handler.
 */
using System;
using System.Transactions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.Editors;
using static GEOS.ViewModels.CRM.Contacts.ContactsManagerViewModel;
using GEOS.ViewModels.CRM.Contacts;
using Microsoft.AppCenter.Crashes;
using DevExpress.XamarinForms.Grid;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using GEOS.Services;
using GEOS.Models;
using System.Linq;
using DevExpress.XamarinForms.Navigation;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;

namespace GEOS.Views.CRM.Contacts
{
    [XamlFilePath("Views\\CRM\\Contacts\\ContactsManager.xaml")]
    public partial class ContactsManager : ContentPage
    {
        /// <summary>
        /// Set only by InitializeComponent, so it is null before that method runs.
        /// </summary>
        private DrawerView drawer;
        private SearchBar searchBar;

        /// <summary>
        /// Calls the TranslateExtension markup extension directly with a null service provider and
        /// returns its binding, which titles, labels and placeholders use for localized text.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Reads from the application-wide resources, and callers cast the result to Color or
        /// double.
        /// </summary>
        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds in code the tree a XAML file would declare. The rows come from the item templates of
        /// the other pieces of this page. Bindings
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
            groupEdit.SetValue(ItemsEditBase.ItemTemplateProperty, CreateEnumeratedItemTemplate());
            filterPanel.Children.Add(groupEdit);

            var regionEdit = new ComboBoxEdit();
            regionEdit.SetBinding(ItemsEditBase.ItemsSourceProperty, "RegionList");
            regionEdit.SetBinding(EditBase.LabelTextProperty, Translate("Region"));
            regionEdit.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            regionEdit.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedRegion");
            regionEdit.SetValue(ItemsEditBase.ItemTemplateProperty, CreateEnumeratedItemTemplate());
            filterPanel.Children.Add(regionEdit);

            var countryEdit = new ComboBoxEdit();
            countryEdit.SetBinding(ItemsEditBase.ItemsSourceProperty, "CountriesToDisplay");
            countryEdit.SetValue(ComboBoxEdit.ApplyItemTemplateToSelectedItemProperty, true);
            countryEdit.SetBinding(EditBase.LabelTextProperty, Translate("Country"));
            countryEdit.SetValue(ItemsEditBase.DisplayMemberProperty, "Name");
            countryEdit.SetValue(ComboBoxEdit.IsFilterEnabledProperty, true);
            countryEdit.SetValue(ComboBoxEdit.FilterModeProperty, DevExpress.XamarinForms.Editors.FilterMode.Contains);
            countryEdit.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedCountry");
            countryEdit.SetValue(ItemsEditBase.ItemTemplateProperty, CreateCountryTemplate());
            filterPanel.Children.Add(countryEdit);

            var departmentEdit = new ComboBoxEdit();
            departmentEdit.SetBinding(ItemsEditBase.ItemsSourceProperty, "DepartmentList");
            departmentEdit.SetBinding(EditBase.LabelTextProperty, Translate("Department"));
            departmentEdit.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            departmentEdit.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedDepartment");
            departmentEdit.SetValue(ItemsEditBase.ItemTemplateProperty, CreateEnumeratedItemTemplate());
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
            BindableLayout.SetItemTemplate(filtersLayout, CreateFilterBallonTemplate());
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
            customersView.ItemTemplate = new DataTemplate(new CustomerItemTemplate().LoadDataTemplate);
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
