/*
 * The page builds its filter drawer and main content in code and binds each control by property
 * name to members of CCatalogueManagerViewModel, so the view model supplies data, visibility and
 * enabled state. BuildLayout creates the drawer's pickers, cavities entry and sealed switch, plus
 * the main area's reference search row, filter chips, connectors list and activity indicator, then
 * hands both trees to drawer. CreatePicker is the shared helper for the pickers. Resfresh and
 * Drawer_OnStateChanged write view-model state straight onto controls, namely the loading overlay
 * and the sealed switch, instead of going through bindings.
 */
using System;
using System.Threading.Tasks;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Navigation;
using DevExpress.XamarinForms.Scheduler;
using NORBEMEX.Helper;
using NORBEMEX.Models;
using NORBEMEX.Models.CCM;
using NORBEMEX.ViewModels.CCM;
using NORBEMEX.Webservice;
using NORBEMEX.Webservice.CCM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.CCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CCatalogueManager : ContentPage
    {
        #region ///////////////////////////  Méthodes  /////////////////////////////
        /// <summary>
        /// Reads IsRefreshing twice with a 10 ms yield in between, so a change made while the delay
        /// runs still reaches the overlay; being async void, callers cannot await it or catch its
        /// exceptions.
        /// </summary>
        private async void Resfresh()
        {
            ovrl_loading.IsVisible = CCatalogueManagerViewModel.IsRefreshing;
            await Task.Delay(10);
            ovrl_loading.IsVisible = CCatalogueManagerViewModel.IsRefreshing;
        }

        /// <summary>
        /// Both paths resolve against the picker's inherited BindingContext; only SelectedItem is
        /// two-way, so a user's choice is written back to the view model while the item list flows
        /// one way.
        /// </summary>
        private Picker CreatePicker(string itemsSourcePath, string selectedItemPath)
        {
            var picker = new Picker();
            picker.SetBinding(Picker.ItemsSourceProperty, itemsSourcePath);
            picker.SetBinding(Picker.SelectedItemProperty, selectedItemPath, BindingMode.TwoWay);
            return picker;
        }

        private void BuildLayout()
        {
            // Filters drawer
            var clearFiltersButton = new Button();
            // Binding paths come from nameof, so renaming a view-model member updates the path
            // here, whereas a typo in a literal string would fail silently at runtime.
            clearFiltersButton.SetBinding(Button.CommandProperty, nameof(CCatalogueManagerViewModel.ClearFilters));

            var familyPicker = CreatePicker(nameof(CCatalogueManagerViewModel.FamiliesList), nameof(CCatalogueManagerViewModel.FamilySelected));

            var subFamilyPicker = CreatePicker(nameof(CCatalogueManagerViewModel.SubFamiliesList), nameof(CCatalogueManagerViewModel.SubFamilySelected));
            // The sub-family picker stays disabled until SubFamaliesEnable becomes true.
            subFamilyPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(CCatalogueManagerViewModel.SubFamaliesEnable));

            var colorPicker = CreatePicker(nameof(CCatalogueManagerViewModel.ColorsList), nameof(CCatalogueManagerViewModel.ColorSelected));

            var genderPicker = CreatePicker(nameof(CCatalogueManagerViewModel.GenderList), nameof(CCatalogueManagerViewModel.GenderSelected));

            // The numeric keyboard only shapes on-screen input; the bound value is still the
            // entry's text, pushed two-way to NumberCavities.
            var cavitiesEntry = new Entry { Keyboard = Keyboard.Numeric };
            cavitiesEntry.SetBinding(Entry.TextProperty, nameof(CCatalogueManagerViewModel.NumberCavities), BindingMode.TwoWay);

            var sealedLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The whole sealed row hides when SealedRequest is false, and the switch and label
            // below are also disabled by the same flag.
            sealedLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CCatalogueManagerViewModel.SealedRequest));

            // switchSealed is a field not created in this method; Drawer_OnStateChanged also sets
            // it directly.
            switchSealed.SetBinding(Switch.IsToggledProperty, nameof(CCatalogueManagerViewModel.Sealed), BindingMode.TwoWay);
            switchSealed.SetBinding(VisualElement.IsEnabledProperty, nameof(CCatalogueManagerViewModel.SealedRequest));

            var sealedLabel = new Label { VerticalOptions = LayoutOptions.Center };
            sealedLabel.SetBinding(Label.TextProperty, nameof(CCatalogueManagerViewModel.LabelSwitchSealed));
            sealedLabel.SetBinding(VisualElement.IsEnabledProperty, nameof(CCatalogueManagerViewModel.SealedRequest));

            sealedLayout.Children.Add(switchSealed);
            sealedLayout.Children.Add(sealedLabel);

            var manufacturerPicker = CreatePicker(nameof(CCatalogueManagerViewModel.ManufacturersList), nameof(CCatalogueManagerViewModel.ManufacturerSelected));

            var applyFilterButton = new Button();
            applyFilterButton.SetBinding(Button.CommandProperty, nameof(CCatalogueManagerViewModel.ApplyFilter));

            // Children are stacked top to bottom in the order added here.
            var drawerLayout = new StackLayout();
            drawerLayout.Children.Add(clearFiltersButton);
            drawerLayout.Children.Add(familyPicker);
            drawerLayout.Children.Add(subFamilyPicker);
            drawerLayout.Children.Add(colorPicker);
            drawerLayout.Children.Add(genderPicker);
            drawerLayout.Children.Add(cavitiesEntry);
            drawerLayout.Children.Add(sealedLayout);
            drawerLayout.Children.Add(manufacturerPicker);
            drawerLayout.Children.Add(applyFilterButton);

            // Main content
            var impersonateLabel = new Label();
            impersonateLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CCatalogueManagerViewModel.IsImpersonate));
            impersonateLabel.SetBinding(Label.TextProperty, nameof(CCatalogueManagerViewModel.ImpersonateUser));

            var filtersView = new CollectionView { ItemsLayout = LinearItemsLayout.Horizontal };
            filtersView.SetBinding(ItemsView.ItemsSourceProperty, nameof(CCatalogueManagerViewModel.FiltersList));

            var referenceEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            referenceEntry.SetBinding(Entry.TextProperty, nameof(CCatalogueManagerViewModel.Reference), BindingMode.TwoWay);

            var referenceFrame = new Frame { Padding = 0, HasShadow = false, Content = referenceEntry, HorizontalOptions = LayoutOptions.FillAndExpand };
            // While Error_reference is true the frame border turns red; when it turns false the
            // trigger restores the previous border color.
            referenceFrame.Triggers.Add(new DataTrigger(typeof(Frame))
            {
                Binding = new Binding(nameof(CCatalogueManagerViewModel.Error_reference)),
                Value = true,
                Setters = { new Setter { Property = Frame.BorderColorProperty, Value = Color.Red } }
            });

            var scannerButton = new Button();
            scannerButton.SetBinding(Button.CommandProperty, nameof(CCatalogueManagerViewModel.ScannerButtonClick));

            var searchButton = new Button();
            searchButton.SetBinding(Button.CommandProperty, nameof(CCatalogueManagerViewModel.SearchButton));

            var referenceLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            referenceLayout.SetBinding(VisualElement.BackgroundColorProperty, nameof(CCatalogueManagerViewModel.BackgroundColor));
            referenceLayout.Children.Add(referenceFrame);
            referenceLayout.Children.Add(scannerButton);
            referenceLayout.Children.Add(searchButton);

            // IsLoadMoreEnabled is bound two-way so the collection view can write the flag back to
            // the view model.
            var connectorsView = new DXCollectionView { VerticalOptions = LayoutOptions.FillAndExpand };
            connectorsView.SetBinding(DXCollectionView.ItemsSourceProperty, nameof(CCatalogueManagerViewModel.ConnectorsToDisplay));
            connectorsView.SetBinding(VisualElement.IsVisibleProperty, nameof(CCatalogueManagerViewModel.ConnectorsVisible));
            connectorsView.SetBinding(DXCollectionView.IsLoadMoreEnabledProperty, nameof(CCatalogueManagerViewModel.IsLoadMoreEnabled), BindingMode.TwoWay);

            var loadingIndicator = new ActivityIndicator();
            // The indicator spins from the same IsRefreshing value that Resfresh uses for the
            // overlay.
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(CCatalogueManagerViewModel.IsRefreshing));

            var mainLayout = new StackLayout();
            mainLayout.Children.Add(impersonateLabel);
            mainLayout.Children.Add(filtersView);
            mainLayout.Children.Add(referenceLayout);
            mainLayout.Children.Add(connectorsView);
            mainLayout.Children.Add(loadingIndicator);

            // Replaces whatever content drawer already holds, so this should run once after the
            // page's own controls exist.
            drawer.DrawerContent = drawerLayout;
            drawer.MainContent = mainLayout;
        }

        /// <summary>
        /// Runs on every drawer state change and re-syncs the switch from the view model: IsToggled
        /// is on only when Sealed equals true, so any other value turns it off, and enabled follows
        /// SealedRequest.
        /// </summary>
        private void Drawer_OnStateChanged(object sender, DrawerStateChangedEventArgs e)
        {
            switchSealed.IsToggled = CCatalogueManagerViewModel.Sealed == true;
            switchSealed.IsEnabled = CCatalogueManagerViewModel.SealedRequest;
        }

        #endregion
    }
}
