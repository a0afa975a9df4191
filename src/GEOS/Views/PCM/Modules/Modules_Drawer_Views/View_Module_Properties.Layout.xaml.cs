/*
 * Builds the module properties screen in code: a scroll view wraps one vertical stack that holds,
 * top to bottom, an image carousel with its indicator, the name, a seller and price row, category
 * and description, a separator, a horizontal tab strip and a grid hosting three data grids. Each
 * item or group template is wired by assigning a loader object's LoadDataTemplate to the
 * template's LoadTemplate, so rows are built from this view's factory methods on demand. Captions
 * bind through Translate, and colors and font sizes are read from application resources, which
 * must hold these keys when InitializeComponent runs.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using GEOS.Models.PCM;
using GEOS.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.Modules.Modules_Drawer_Views
{
    public partial class View_Module_Properties : ContentView
    {
        private static Color BlueCompany;

        private CarouselView Carousel;
        private IndicatorView IndicatorView;
        private Label Name;
        private ComboBoxEdit seller;
        /// <summary>
        /// isPriceAvailable and isUnavailablePrice are both placed in column 1 of priceGrid, so
        /// they share one cell.
        /// </summary>
        private ComboBoxEdit isPriceAvailable;
        private TextEdit isUnavailablePrice;
        private TextEdit Category;
        private Label Description;
        private CollectionView Tabs_CollectionView;
        private DataGridView gridView_ways;
        private DataGridView gridView_detections;
        private DataGridView gridView_options;

        /// <summary>
        /// The order of Children.Add calls sets the on-screen order of the stack; all three data
        /// grids are added to gridsHost, whose single Auto row puts them in the same cell.
        /// </summary>
        private void InitializeComponent()
        {
            Color focusedColor = Color.FromHex("#00509F");

            ScrollView scrollView = new ScrollView();
            StackLayout stack = new StackLayout();

            Carousel = new CarouselView();
            IndicatorView = new IndicatorView();
            Name = new Label();
            seller = new ComboBoxEdit();
            isPriceAvailable = new ComboBoxEdit();
            isUnavailablePrice = new TextEdit();
            Category = new TextEdit();
            Description = new Label();
            Tabs_CollectionView = new CollectionView();
            gridView_ways = new DataGridView();
            gridView_detections = new DataGridView();
            gridView_options = new DataGridView();

            // Image carousel
            Carousel.IndicatorView = IndicatorView;
            Carousel.HeightRequest = 200;
            Carousel.Loop = false;
            DataTemplate carouselTemplate = new DataTemplate();
            ((IDataTemplate)carouselTemplate).LoadTemplate = new CarouselItemTemplate
            {
                parentValues = new object[] { carouselTemplate, Carousel, stack, scrollView, this },
                root = this
            }.LoadDataTemplate;
            Carousel.ItemTemplate = carouselTemplate;
            stack.Children.Add(Carousel);

            IndicatorView.IndicatorColor = Color.LightGray;
            IndicatorView.SelectedIndicatorColor = (Color)FindResource("Primary");
            IndicatorView.IndicatorSize = 10;
            IndicatorView.VerticalOptions = LayoutOptions.Center;
            stack.Children.Add(IndicatorView);

            Name.HorizontalTextAlignment = TextAlignment.Center;
            Name.FontAttributes = FontAttributes.Bold;
            stack.Children.Add(Name);

            // Seller and price
            Grid priceGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
                },
                Margin = new Thickness(0, 10, 0, 0)
            };

            Grid.SetColumn(seller, 0);
            seller.IsReadOnly = true;
            seller.ApplyItemTemplateToSelectedItem = true;
            seller.SetBinding(EditBase.LabelTextProperty, Translate("Seller"));
            seller.DisplayMember = "Namel18N";
            seller.FocusedBorderColor = focusedColor;
            seller.FocusedLabelColor = focusedColor;
            seller.FocusedBorderThickness = 1.5;
            seller.IsDropDownIconVisible = false;
            DataTemplate sellerTemplate = new DataTemplate();
            ((IDataTemplate)sellerTemplate).LoadTemplate = new SellerItemTemplate
            {
                parentValues = new object[] { sellerTemplate, seller, priceGrid, stack, scrollView, this },
                root = this
            }.LoadDataTemplate;
            seller.ItemTemplate = sellerTemplate;
            priceGrid.Children.Add(seller);

            Grid.SetColumn(isPriceAvailable, 1);
            isPriceAvailable.IsReadOnly = true;
            isPriceAvailable.ApplyItemTemplateToSelectedItem = true;
            isPriceAvailable.SetBinding(EditBase.LabelTextProperty, Translate("SalePrice"));
            isPriceAvailable.DisplayMember = "Namel18N";
            isPriceAvailable.TextHorizontalAlignment = TextAlignment.End;
            isPriceAvailable.FocusedBorderColor = focusedColor;
            isPriceAvailable.FocusedLabelColor = focusedColor;
            isPriceAvailable.FocusedBorderThickness = 1.5;
            isPriceAvailable.IsDropDownIconVisible = false;
            DataTemplate salePriceTemplate = new DataTemplate();
            ((IDataTemplate)salePriceTemplate).LoadTemplate = new SalePriceItemTemplate
            {
                parentValues = new object[] { salePriceTemplate, isPriceAvailable, priceGrid, stack, scrollView, this },
                root = this
            }.LoadDataTemplate;
            isPriceAvailable.ItemTemplate = salePriceTemplate;
            priceGrid.Children.Add(isPriceAvailable);

            isUnavailablePrice.IsReadOnly = true;
            isUnavailablePrice.SetBinding(EditBase.LabelTextProperty, Translate("SalePrice"));
            isUnavailablePrice.SetBinding(TextEditBase.TextProperty, Translate("NotAvailable"));
            Grid.SetColumn(isUnavailablePrice, 1);
            isUnavailablePrice.TextHorizontalAlignment = TextAlignment.Start;
            isUnavailablePrice.FocusedBorderColor = focusedColor;
            isUnavailablePrice.FocusedLabelColor = focusedColor;
            isUnavailablePrice.FocusedBorderThickness = 1.5;
            isUnavailablePrice.StartIcon = ImageSource.FromFile("ic_unavailable_black");
            isUnavailablePrice.IconColor = (Color)FindResource("TextBoxsColor");
            priceGrid.Children.Add(isUnavailablePrice);
            stack.Children.Add(priceGrid);

            // Category and description
            Category.SetBinding(EditBase.LabelTextProperty, Translate("Category"));
            Category.IsReadOnly = true;
            Category.FocusedBorderColor = focusedColor;
            Category.FocusedLabelColor = focusedColor;
            Category.FocusedBorderThickness = 1.5;
            stack.Children.Add(Category);

            Label descriptionCaption = new Label { Margin = new Thickness(0, 5, 0, 0) };
            descriptionCaption.SetBinding(Label.TextProperty, Translate("Description"));
            descriptionCaption.TextColor = (Color)FindResource("Primary");
            descriptionCaption.FontSize = (double)FindResource("fontBoxes");
            stack.Children.Add(descriptionCaption);

            if (Device.RuntimePlatform == Device.Android)
                Description.Padding = new Thickness(5, 0, 5, 0);
            else if (Device.RuntimePlatform == Device.iOS)
                Description.Padding = new Thickness(5, 2.5, 5, 5);
            stack.Children.Add(Description);

            BoxView separator = new BoxView
            {
                Margin = new Thickness(0, 10, 0, 0),
                Background = new SolidColorBrush(Color.FromHex("#00509F")),
                HeightRequest = 1.5
            };
            stack.Children.Add(separator);

            // Tabs
            Tabs_CollectionView.ItemsLayout = LinearItemsLayout.Horizontal;
            Tabs_CollectionView.HeightRequest = 40;
            Tabs_CollectionView.Margin = new Thickness(-5, 0, 0, -8);
            DataTemplate tabTemplate = new DataTemplate();
            ((IDataTemplate)tabTemplate).LoadTemplate = new TabItemTemplate
            {
                parentValues = new object[] { tabTemplate, Tabs_CollectionView, stack, scrollView, this },
                root = this
            }.LoadDataTemplate;
            Tabs_CollectionView.ItemTemplate = tabTemplate;
            stack.Children.Add(Tabs_CollectionView);

            // Grids shown by the tabs
            Grid gridsHost = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            ConfigureGrid(gridView_ways);
            gridView_ways.Columns.Add(CreateNameColumn());
            gridsHost.Children.Add(gridView_ways);

            ConfigureGrid(gridView_detections);
            DataTemplate detectionGroupTemplate = new DataTemplate();
            ((IDataTemplate)detectionGroupTemplate).LoadTemplate = new DetectionGroupCaptionTemplate
            {
                parentValues = new object[] { detectionGroupTemplate, gridView_detections, gridsHost, stack, scrollView, this },
                root = this
            }.LoadDataTemplate;
            gridView_detections.GroupCaptionTemplate = detectionGroupTemplate;
            gridView_detections.Columns.Add(CreateGroupColumn());
            gridView_detections.Columns.Add(CreateNameColumn());
            gridsHost.Children.Add(gridView_detections);

            ConfigureGrid(gridView_options);
            DataTemplate optionGroupTemplate = new DataTemplate();
            ((IDataTemplate)optionGroupTemplate).LoadTemplate = new OptionGroupCaptionTemplate
            {
                parentValues = new object[] { optionGroupTemplate, gridView_options, gridsHost, stack, scrollView, this },
                root = this
            }.LoadDataTemplate;
            gridView_options.GroupCaptionTemplate = optionGroupTemplate;
            gridView_options.Columns.Add(CreateGroupColumn());
            gridView_options.Columns.Add(CreateNameColumn());
            gridsHost.Children.Add(gridView_options);

            stack.Children.Add(gridsHost);

            scrollView.Content = stack;
            Content = scrollView;
        }

        /// <summary>
        /// Gives every data grid the same rounded corners, header height, header and cell styles,
        /// and turns off selecting a row on load.
        /// </summary>
        private static void ConfigureGrid(DataGridView grid)
        {
            CornerRadiusEffect.SetCornerRadius(grid, new CornerRadius(5));
            grid.ColumnHeaderHeight = 45;
            grid.AllowInitiallySelectedRow = false;
            grid.ColumnHeaderStyle = new ColumnHeaderStyle
            {
                FontSize = 15,
                FontColor = (Color)FindResource("TextBoxsColor"),
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(5),
                BackgroundColor = Color.FromHex("#E5E5E5")
            };
            grid.CellStyle = new CellStyle
            {
                FontSize = 13,
                FontColor = (Color)FindResource("TextBoxsColor")
            };
        }

        /// <summary>
        /// Groups rows by the display text of Group.Name, so rows with equal names fall under one
        /// caption drawn by the grid's GroupCaptionTemplate.
        /// </summary>
        private static TextColumn CreateGroupColumn()
        {
            return new TextColumn
            {
                FieldName = "Group.Name",
                IsGrouped = true,
                GroupInterval = ColumnGroupInterval.DisplayText
            };
        }

        /// <summary>
        /// Returns a new column on each call, so each grid that uses it gets its own instance with
        /// a translated caption.
        /// </summary>
        private static TextColumn CreateNameColumn()
        {
            TextColumn column = new TextColumn
            {
                FieldName = "Name",
                VerticalContentAlignment = TextAlignment.Center,
                HorizontalContentAlignment = TextAlignment.Center,
                AllowSort = DefaultBoolean.False
            };
            column.SetBinding(GridColumn.CaptionProperty, Translate("Name"));
            return column;
        }

        private static BindingBase Translate(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static object FindResource(string key)
        {
            // Reads from the current application's resource dictionary, so Application.Current
            // must already be set; callers cast the result to Color or double.
            return Application.Current.Resources[key];
        }

        // Each loader builds one row from the template helpers of this view; parentValues is the
        // parent chain handed over by InitializeComponent.
        private sealed class CarouselItemTemplate
        {
            internal object[] parentValues;
            internal View_Module_Properties root;
            /// <summary>
            /// Invoked each time the carousel needs an item view; it builds fresh content from the
            /// template this view creates.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.CreateCarouselImageTemplate().CreateContent();
            }
        }

        private sealed class SellerItemTemplate
        {
            internal object[] parentValues;
            internal View_Module_Properties root;
            internal object LoadDataTemplate()
            {
                // The seller and sale price loaders both build their rows from the same
                // CreateEnumeratedItemTemplate.
                return CreateEnumeratedItemTemplate().CreateContent();
            }
        }

        private sealed class SalePriceItemTemplate
        {
            internal object[] parentValues;
            internal View_Module_Properties root;
            internal object LoadDataTemplate()
            {
                return CreateEnumeratedItemTemplate().CreateContent();
            }
        }

        private sealed class TabItemTemplate
        {
            internal object[] parentValues;
            internal View_Module_Properties root;
            internal object LoadDataTemplate()
            {
                return root.CreateTabTemplate().CreateContent();
            }
        }

        private sealed class DetectionGroupCaptionTemplate
        {
            internal object[] parentValues;
            internal View_Module_Properties root;
            internal object LoadDataTemplate()
            {
                // Detection and option group captions are built from the same CreateValueTemplate.
                return root.CreateValueTemplate().CreateContent();
            }
        }

        private sealed class OptionGroupCaptionTemplate
        {
            internal object[] parentValues;
            internal View_Module_Properties root;
            internal object LoadDataTemplate()
            {
                return root.CreateValueTemplate().CreateContent();
            }
        }
    }
}
