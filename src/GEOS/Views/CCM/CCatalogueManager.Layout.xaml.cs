/*
 * Builds the catalogue page in code. A right-side drawer holds filter editors bound to view-model
 * properties. The main grid holds an impersonation banner, filter balloons, a reference search and
 * a paged connector list. The apply button runs its command and then closes the drawer.
 */
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Navigation;
using Xamarin.Forms;
using GEOS.Models.CCM;
using Xamarin.CommunityToolkit.Extensions;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.Effects;
using GEOS.Models;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM
{
    public partial class CCatalogueManager : ContentPage
    {
        /// <summary>
        /// Kept as a field so Close_Drawer can close it.
        /// </summary>
        private DrawerView drawer;
        private Switch switchSealed;

        private void InitializeComponent()
        {
            drawer = new DrawerView();
            switchSealed = new Switch();

            SetBinding(TitleProperty, Translate("ConnectorCatalog"));
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                IconOverride = Device.RuntimePlatform == Device.iOS ? ImageSource.FromFile("ic_arrow_back_ios") : null
            });

            drawer.SetValue(DrawerView.DrawerPositionProperty, DevExpress.XamarinForms.Navigation.Position.Right);
            drawer.SetValue(DrawerView.DrawerBehaviorProperty, DrawerBehavior.SlideOnTop);
            drawer.SetValue(DrawerView.ScrimColorProperty, Color.FromRgba(0, 0, 0, 128));
            drawer.SetValue(DrawerView.IsDrawerShadowVisibleProperty, true);
            drawer.SetValue(DrawerView.DrawerShadowHeightProperty, 3d);
            drawer.SetValue(DrawerView.DrawerShadowRadiusProperty, 10d);
            drawer.SetValue(DrawerView.IsDrawerOpenedProperty, false);

            // Filters drawer
            var filtersLayout = new StackLayout { Padding = new Thickness(15, 10, 15, 10) };

            var clearLabel = new Label
            {
                TextColor = GetResource<Color>("Secondary"),
                HorizontalOptions = LayoutOptions.End,
                FontSize = GetResource<double>("fontBoxes"),
                Margin = new Thickness(0, 0, 0, -5)
            };
            clearLabel.SetBinding(Label.TextProperty, Translate("Clear"));
            clearLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.2);
            var clearTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            clearTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ClearFilters"));
            clearLabel.GestureRecognizers.Add(clearTap);
            filtersLayout.Children.Add(clearLabel);

            var familyCombo = new ComboBoxEdit();
            familyCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("FamiliesList"));
            familyCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("FamilySelected"));
            familyCombo.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            familyCombo.SetBinding(EditBase.LabelTextProperty, Translate("Family"));
            familyCombo.SetValue(ItemsEditBase.ItemTemplateProperty, CreateCenteredDropDownItemTemplate());
            filtersLayout.Children.Add(familyCombo);

            var subFamilyCombo = new ComboBoxEdit();
            subFamilyCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("SubFamiliesList"));
            subFamilyCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("SubFamilySelected"));
            subFamilyCombo.SetBinding(VisualElement.IsEnabledProperty, new Binding("SubFamaliesEnable"));
            subFamilyCombo.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            subFamilyCombo.SetBinding(EditBase.LabelTextProperty, Translate("SubFamily"));
            subFamilyCombo.SetValue(ItemsEditBase.ItemTemplateProperty, CreateCenteredDropDownItemTemplate());
            filtersLayout.Children.Add(subFamilyCombo);

            var colorCombo = new ComboBoxEdit();
            colorCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("ColorsList"));
            colorCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("ColorSelected"));
            colorCombo.SetValue(ItemsEditBase.DisplayMemberProperty, "Name");
            colorCombo.SetBinding(EditBase.LabelTextProperty, Translate("Color"));
            colorCombo.SetValue(ComboBoxEdit.ApplyItemTemplateToSelectedItemProperty, true);
            colorCombo.SetValue(ItemsEditBase.ItemTemplateProperty, new DataTemplate(LoadColorItemTemplate));
            filtersLayout.Children.Add(colorCombo);

            var genderCombo = new ComboBoxEdit();
            genderCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("GenderList"));
            genderCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("GenderSelected"));
            genderCombo.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            genderCombo.SetBinding(EditBase.LabelTextProperty, Translate("Gender"));
            genderCombo.SetValue(ComboBoxEdit.ApplyItemTemplateToSelectedItemProperty, true);
            genderCombo.SetValue(ItemsEditBase.ItemTemplateProperty, CreateIconDropDownItemTemplate());
            filtersLayout.Children.Add(genderCombo);

            var cavitiesEdit = new NumericEdit();
            cavitiesEdit.SetBinding(EditBase.LabelTextProperty, Translate("Cavities"));
            cavitiesEdit.SetBinding(NumericEdit.ValueProperty, new Binding("NumberCavities"));
            cavitiesEdit.SetValue(NumericEdit.AllowNullValueProperty, true);
            cavitiesEdit.SetValue(NumericEdit.MaxDecimalDigitCountProperty, 0);
            cavitiesEdit.VerticalOptions = LayoutOptions.Center;
            filtersLayout.Children.Add(cavitiesEdit);

            var sealedLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0)
            };

            var sealedCheckBox = new CheckBox { VerticalOptions = LayoutOptions.Center };
            sealedCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("SealedRequest"));
            sealedLayout.Children.Add(sealedCheckBox);

            var sealedLabel = new Label
            {
                FontSize = GetResource<double>("fontBoxes"),
                TextColor = GetResource<Color>("Primary"),
                VerticalTextAlignment = TextAlignment.Center,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(-10, 0, 10, 0) : default(Thickness)
            };
            sealedLabel.SetBinding(Label.TextProperty, Translate("Sealed"));
            sealedLayout.Children.Add(sealedLabel);

            switchSealed.VerticalOptions = LayoutOptions.Center;
            switchSealed.SetBinding(Switch.IsToggledProperty, new Binding("Sealed"));
            switchSealed.SetBinding(VisualElement.IsVisibleProperty, new Binding("SealedRequest"));
            sealedLayout.Children.Add(switchSealed);

            var switchSealedLabel = new Label
            {
                FontSize = GetResource<double>("dropDownItemFontSize"),
                TextColor = GetResource<Color>("Primary"),
                VerticalTextAlignment = TextAlignment.Center
            };
            switchSealedLabel.SetBinding(Label.TextProperty, new Binding("LabelSwitchSealed"));
            switchSealedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SealedRequest"));
            sealedLayout.Children.Add(switchSealedLabel);

            filtersLayout.Children.Add(sealedLayout);

            var manufacturerCombo = new ComboBoxEdit();
            manufacturerCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, new Binding("ManufacturersList"));
            manufacturerCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, new Binding("ManufacturerSelected"));
            manufacturerCombo.SetValue(ItemsEditBase.DisplayMemberProperty, "Namel18N");
            manufacturerCombo.SetBinding(EditBase.LabelTextProperty, Translate("Manufacturers"));
            manufacturerCombo.SetValue(ComboBoxEdit.IsFilterEnabledProperty, true);
            manufacturerCombo.SetValue(ComboBoxEdit.FilterModeProperty, DevExpress.XamarinForms.Editors.FilterMode.Contains);
            manufacturerCombo.SetValue(ItemsEditBase.ItemTemplateProperty, CreateCenteredDropDownItemTemplate());
            filtersLayout.Children.Add(manufacturerCombo);

            var applyFilterButton = new Button { Margin = new Thickness(0, 20, 0, 10) };
            applyFilterButton.SetBinding(Button.TextProperty, Translate("ApplyFilter"));
            applyFilterButton.SetBinding(Button.CommandProperty, new Binding("ApplyFilter"));
            applyFilterButton.Clicked += Close_Drawer;
            filtersLayout.Children.Add(applyFilterButton);

            drawer.SetValue(DrawerView.DrawerContentProperty, filtersLayout);

            // Main content
            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var impersonateFrame = new Frame
            {
                BackgroundColor = Color.FromRgb(0, 80, 159),
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, -10)
            };
            impersonateFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImpersonate"));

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
            var impersonateUserLabel = new Label { TextColor = Color.White, FontSize = 14 };
            impersonateUserLabel.SetBinding(Label.TextProperty, new Binding("ImpersonateUser"));
            impersonateLayout.Children.Add(impersonateUserLabel);
            impersonateFrame.Content = impersonateLayout;
            mainGrid.Children.Add(impersonateFrame);

            var filtersBallonLayout = new StackLayout();
            Grid.SetRow(filtersBallonLayout, 1);
            var filtersFlex = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start,
                Padding = Device.RuntimePlatform == Device.iOS
                    ? new Thickness(10, 0, 10, 5)
                    : Device.RuntimePlatform == Device.Android ? new Thickness(10, 0, 10, 0) : default(Thickness)
            };
            filtersFlex.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FiltersList"));
            BindableLayout.SetItemTemplate(filtersFlex, CreateFilterBalloonTemplate());
            filtersBallonLayout.Children.Add(filtersFlex);
            mainGrid.Children.Add(filtersBallonLayout);

            var searchGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) }
                },
                Padding = new Thickness(10, -10, 10, 5),
                RowSpacing = 10
            };
            Grid.SetRow(searchGrid, 2);

            var referenceEdit = new TextEdit();
            referenceEdit.SetBinding(EditBase.LabelTextProperty, Translate("Reference"));
            referenceEdit.SetBinding(TextEditBase.TextProperty, new Binding("Reference"));
            referenceEdit.SetBinding(EditBase.HasErrorProperty, new Binding("Error_reference"));
            referenceEdit.SetValue(EditBase.EndIconProperty, ImageSource.FromFile("ic_scanner.png"));
            referenceEdit.SetValue(EditBase.EndIconColorProperty, GetResource<Color>("Primary"));
            referenceEdit.SetBinding(EditBase.EndIconCommandProperty, new Binding("ScannerButtonClick"));
            searchGrid.Children.Add(referenceEdit);

            var searchButton = new Button
            {
                ImageSource = ImageSource.FromFile("ic_searchblue"),
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 55
            };
            Grid.SetColumn(searchButton, 1);
            searchButton.SetBinding(Button.CommandProperty, new Binding("SearchButton"));
            searchGrid.Children.Add(searchButton);

            var separator = new BoxView { BackgroundColor = GetResource<Color>("Primary") };
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, 2);
            searchGrid.Children.Add(separator);

            mainGrid.Children.Add(searchGrid);

            var connectorsLayout = new StackLayout();
            Grid.SetRow(connectorsLayout, 3);
            connectorsLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));

            var connectorsView = new DXCollectionView
            {
                IndicatorColor = GetResource<Color>("Secondary")
            };
            connectorsView.SetBinding(DXCollectionView.ItemsSourceProperty, new Binding("ConnectorsToDisplay"));
            connectorsView.SetBinding(VisualElement.IsVisibleProperty, new Binding("ConnectorsVisible"));
            connectorsView.SetBinding(DXCollectionView.IsLoadMoreEnabledProperty, new Binding("IsLoadMoreEnabled"));
            connectorsView.SetBinding(DXCollectionView.IsRefreshingProperty, new Binding("IsRefreshing", BindingMode.TwoWay));
            connectorsView.SetBinding(DXCollectionView.LoadMoreCommandProperty, new Binding("LoadMoreCommand"));
            connectorsView.SetValue(DXCollectionView.ItemTemplateProperty, new DataTemplate(LoadConnectorTemplate));
            connectorsLayout.Children.Add(connectorsView);

            var countLabel = new Label
            {
                TextColor = GetResource<Color>("Secondary"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = GetResource<double>("fontBoxes"),
                Margin = new Thickness(10, -7.5, 10, 0)
            };
            countLabel.SetBinding(Label.TextProperty, new Binding("CountConnectors"));
            countLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ConnectorsVisible"));
            connectorsLayout.Children.Add(countLabel);

            mainGrid.Children.Add(connectorsLayout);

            drawer.SetValue(DrawerView.MainContentProperty, mainGrid);
            Content = drawer;
        }

        private static BindingBase Translate(string key)
        {
            // Runs the markup extension directly, without a service provider, to get a binding for
            // the key.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        public void Close_Drawer(object sender, EventArgs e)
        {
            drawer.IsDrawerOpened = false;

        }

    }
}
