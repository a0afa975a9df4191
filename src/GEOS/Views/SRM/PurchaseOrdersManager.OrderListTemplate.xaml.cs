/*
 * Builds, in code, the view for one entry of the purchase-order manager and returns it as a
 * vertical stack. The stack holds a header with a warehouse picker, a warehouse-count badge, a
 * filters button, a separator and a horizontal strip of filter items. Below that come a select-all
 * row, the list of orders, and a footer with an order count and a Cancel button. Most bindings use
 * paths on the element's own BindingContext. The filter list, LongPressActive and CancelCommand
 * instead bind to the nearest ancestor whose BindingContext is a POManagerViewModel. Colors and
 * font sizes are looked up in root's resources first and then in the application's.
 */
using System.Linq;
using DevExpress.XamarinForms.Editors;
using GEOS.ViewModels.SRM;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.SRM
{
    public partial class PurchaseOrdersManager : ContentPage
    {
        private sealed partial class OrderListTemplate
        {
            /// <summary>
            /// Each call builds a new tree, so no views are shared between the results of separate
            /// calls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var content = new StackLayout
                {
                    Padding = new Thickness(10d, 10d, 10d, 5d)
                };

                // Three rows: the picker row, a 1-unit row that gives the separator its height,
                // and the filter strip. The negative vertical margins pull the header 5 units into
                // the surrounding padding above and below.
                var headerGrid = new Grid
                {
                    Margin = new Thickness(0d, -5d, 0d, -5d),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = 1 },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // The fixed 55-unit row holds the picker (135 wide), the badge (sized to content)
                // and the filters control, which takes the remaining width.
                var topGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 55 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 135 },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var warehouseCombo = new ComboBoxEdit();
                warehouseCombo.SetBinding(ItemsEditBase.ItemsSourceProperty, "WarehousesList");
                Grid.SetColumn(warehouseCombo, 0);
                // With this set, the selected warehouse is drawn with the same item template as
                // the entries in the drop-down.
                warehouseCombo.SetValue(ComboBoxEdit.ApplyItemTemplateToSelectedItemProperty, true);
                warehouseCombo.SetValue(ItemsEditBase.DisplayMemberProperty, "Name");
                // Translate yields a binding rather than a fixed string, so the label is set
                // through a binding.
                warehouseCombo.SetBinding(EditBase.LabelTextProperty, Translate("Warehouse"));
                warehouseCombo.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedWarehouse");
                warehouseCombo.SetValue(EditBase.BoxHeightProperty, 42d);
                warehouseCombo.SetValue(ItemsEditBase.ItemTemplateProperty, root.CreateWarehouseItemTemplate());
                topGrid.Children.Add(warehouseCombo);

                // A 25×25 box with a 12.5 corner radius on its background gives a circle. The 12.5
                // top margin lowers it to sit beside the picker's box rather than its label.
                var badgeGrid = new Grid
                {
                    Margin = new Thickness(0d, 12.5, 0d, 0d),
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 25d,
                    WidthRequest = 25d
                };
                Grid.SetColumn(badgeGrid, 1);
                // The badge is shown only when the bound MoreThanOneWarehouseVisible is true;
                // NumberWarehouses supplies its text.
                badgeGrid.SetBinding(VisualElement.IsVisibleProperty, "MoreThanOneWarehouseVisible");

                var badgeBackground = new BoxView
                {
                    BackgroundColor = (Color)Resource("Primary"),
                    CornerRadius = new CornerRadius(12.5)
                };
                badgeGrid.Children.Add(badgeBackground);

                var badgeLabel = new Label
                {
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 11d
                };
                badgeLabel.SetBinding(Label.TextProperty, "NumberWarehouses");
                badgeGrid.Children.Add(badgeLabel);
                topGrid.Children.Add(badgeGrid);

                var filtersStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0d, 12.5, 10d, 0d),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(filtersStack, 2);
                // Pressing anywhere on the stack dims it to half opacity. Only the image button's
                // Clicked is wired to an action.
                TouchEffect.SetPressedOpacity(filtersStack, 0.5);

                var filtersLabel = new Label
                {
                    TextColor = (Color)Resource("Primary"),
                    FontSize = (double)Resource("fontBoxes"),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                filtersLabel.SetBinding(Label.TextProperty, Translate("Filters"));
                filtersStack.Children.Add(filtersLabel);

                var filtersButton = new ImageButton
                {
                    Source = ImageSource.FromFile("ic_adjustBlue.png"),
                    HeightRequest = 25d,
                    WidthRequest = 25d
                };
                filtersButton.Clicked += root.FiltersButton_Clicked;
                filtersStack.Children.Add(filtersButton);
                topGrid.Children.Add(filtersStack);
                headerGrid.Children.Add(topGrid);

                // No height is set here; the separator takes its 1-unit height from header row 1.
                var separator = new BoxView
                {
                    BackgroundColor = (Color)Resource("Primary")
                };
                Grid.SetRow(separator, 1);
                headerGrid.Children.Add(separator);

                // NoWrap on the flex layout below keeps every filter item on one line, and this
                // scroll view lets that line scroll sideways when it is wider than the screen.
                var filtersScroll = new ScrollView
                {
                    Orientation = ScrollOrientation.Horizontal
                };
                Grid.SetRow(filtersScroll, 2);

                var filtersFlex = new FlexLayout
                {
                    Direction = FlexDirection.Row,
                    Wrap = FlexWrap.NoWrap,
                    JustifyContent = FlexJustify.Start,
                    Padding = new Thickness(10d, 0d, 10d, 0d),
                    Margin = new Thickness(0d, 0d, 0d, 5d)
                };
                // Bound through the view-model ancestor rather than a plain path, so the filter
                // list is read from the POManagerViewModel found up the tree.
                filtersFlex.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FiltersList", source: ViewModelSource()));
                // Each filter item is created from the template that root.LoadDataTemplate
                // returns.
                BindableLayout.SetItemTemplate(filtersFlex, root.LoadDataTemplate());
                filtersScroll.Content = filtersFlex;
                headerGrid.Children.Add(filtersScroll);
                content.Children.Add(headerGrid);

                var selectAllGrid = new Grid
                {
                    Margin = new Thickness(-5d, 0d, -5d, -5d),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The select-all row is visible only while the view model's LongPressActive is
                // true; the check box binds SelectAll on the local context.
                selectAllGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("LongPressActive", source: ViewModelSource()));

                var selectAllCheckBox = new CheckBox();
                selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, "SelectAll");
                selectAllGrid.Children.Add(selectAllCheckBox);

                var selectAllLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(-2.5, -3d, 0d, 0d),
                    TextColor = (Color)Resource("TextBoxsColor"),
                    FontSize = (double)Resource("fontBoxes")
                };
                selectAllLabel.SetBinding(Label.TextProperty, Translate("All"));
                Grid.SetColumn(selectAllLabel, 1);
                selectAllGrid.Children.Add(selectAllLabel);
                content.Children.Add(selectAllGrid);

                var ordersView = new CollectionView();
                ordersView.SetBinding(ItemsView.ItemsSourceProperty, "OrdersToDisplay");
                // The row template loader shares this loader's root. Its LoadDataTemplate method
                // becomes the DataTemplate factory and runs when a row is created. Because of
                // that, parentValues can still be assigned after the template is constructed and
                // before it is attached.
                var orderTemplateLoader = new OrderRowTemplate { root = root };
                var orderTemplate = new DataTemplate(orderTemplateLoader.LoadDataTemplate);
                // The ancestor chain handed to the rows starts with the nearest element: the row
                // template, then the orders view, then this stack, then this loader's own
                // parentValues.
                orderTemplateLoader.parentValues = WithParents(orderTemplate, ordersView, content);
                ordersView.ItemTemplate = orderTemplate;
                content.Children.Add(ordersView);

                // EndAndExpand pushes the footer to the bottom of the stack. The two star columns
                // around the auto column center the Cancel button while the count sits at the
                // left.
                var footerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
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

                var countLabel = new Label
                {
                    TextColor = (Color)Resource("Secondary"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    FontSize = (double)Resource("fontBoxes")
                };
                countLabel.SetBinding(Label.TextProperty, "CountPOs");
                // Android and iOS get small negative margins to tighten the count label. On other
                // platforms the label keeps its default margin.
                if (Device.RuntimePlatform == Device.Android)
                    countLabel.Margin = new Thickness(0d, -5d, 0d, -5d);
                else if (Device.RuntimePlatform == Device.iOS)
                    countLabel.Margin = new Thickness(0d, 0d, 0d, -5d);
                footerGrid.Children.Add(countLabel);

                var cancelButton = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 130d
                };
                cancelButton.SetBinding(Button.TextProperty, Translate("Cancel"));
                cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelCommand", source: ViewModelSource()));
                // Like the select-all row, Cancel appears only while LongPressActive is true, and
                // it runs the view model's CancelCommand.
                cancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("LongPressActive", source: ViewModelSource()));
                Grid.SetColumn(cancelButton, 1);
                footerGrid.Children.Add(cancelButton);
                content.Children.Add(footerGrid);

                return content;
            }

            /// <summary>
            /// A new source is returned on every call. In FindAncestorBindingContext mode it
            /// resolves to the first ancestor whose BindingContext is of type POManagerViewModel.
            /// </summary>
            private static RelativeBindingSource ViewModelSource()
            {
                return new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(POManagerViewModel));
            }

            private static BindingBase Translate(string text)
            {
                // The extension is invoked directly through its IMarkupExtension<BindingBase>
                // interface with a null service provider. The binding it produces can then be set
                // on any bindable property.
                return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
            }

            private object Resource(string key)
            {
                // A key in root's resources takes precedence. Otherwise the application dictionary
                // is indexed, and its indexer throws if the key is absent there as well. Callers
                // cast the result, so a value of the wrong type also throws.
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            private object[] WithParents(params object[] ancestors)
            {
                // The given ancestors come first and stored parentValues follow; a null
                // parentValues counts as empty. For example, with parentValues [P], WithParents(t,
                // v, c) returns [t, v, c, P].
                return ancestors.Concat(parentValues ?? new object[0]).ToArray();
            }
        }
    }
}
