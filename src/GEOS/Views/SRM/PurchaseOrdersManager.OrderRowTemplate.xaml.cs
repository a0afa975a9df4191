/*
 * Builds the visual tree for one purchase-order row in code. The outer two-column grid puts a
 * selection checkbox in the first column and a four-row, three-column order grid in the second.
 * The order grid shows a status badge, the order code and an icon, the supplier name, the date,
 * the amount and a separator. Row fields bind to the row's own binding context. Commands and the
 * long-press flag bind to the nearest ancestor whose binding context is a POManagerViewModel, and
 * colours and the converter come from FindTemplateResource.
 */
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using GEOS.ViewModels.SRM;

namespace GEOS.Views.SRM {

    public partial class PurchaseOrdersManager : global::Xamarin.Forms.ContentPage {

        private sealed partial class OrderListTemplate {

            internal sealed partial class OrderRowTemplate {

                /// <summary>
                /// Ancestors searched in order for resources by FindTemplateResource; the first one
                /// holding the key wins, and when this is null only application resources are used.
                /// </summary>
                internal object[] parentValues;
                internal PurchaseOrdersManager root;

                /// <summary>
                /// Each call builds and returns a brand-new tree, so every row gets its own
                /// controls and bindings; nothing is cached between calls.
                /// </summary>
                internal object LoadDataTemplate() {
                    // This local shadows the root field, so inside this method root means the
                    // outer row grid, not the page.
                    var root = new Grid
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star }
                        }
                    };

                    var selectionCheckBox = new CheckBox
                    {
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(-5, 8, -8, 0)
                    };
                    // IsSelected is read from the row item itself, whereas the visibility below
                    // comes from the view model, so selection state is kept per order.
                    selectionCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
                    // The relative source walks up the visual tree at runtime, so this binding
                    // only resolves once the row sits under an element whose binding context is a
                    // POManagerViewModel.
                    selectionCheckBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("LongPressActive", source: FindViewModel()));
                    root.Children.Add(selectionCheckBox);

                    // Row 0 is sized to the status badge, rows 1 and 2 are fixed at 24 units each,
                    // and row 3 is a 1-unit line for the separator. Columns hold the code and
                    // icon, the supplier, and the date and amount.
                    var orderGrid = new Grid
                    {
                        Padding = new Thickness(4),
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = 24 },
                            new RowDefinition { Height = 24 },
                            new RowDefinition { Height = 1 }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Auto }
                        }
                    };
                    // Column 1 of the outer grid, to the right of the checkbox's auto column.
                    Grid.SetColumn(orderGrid, 1);
                    orderGrid.SetValue(TouchEffect.PressedOpacityProperty, 0.5);
                    // Long-press goes to the view model's command through the touch effect, while
                    // the single tap below is handled by a separate gesture recognizer.
                    orderGrid.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("LongPressCommand", source: FindViewModel()));

                    var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                    // The "." path passes the whole row item as the parameter, so POTapped
                    // receives the tapped order rather than a single field.
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    // Uses the same ancestor lookup as the checkbox, so taps do nothing until the
                    // row is attached beneath the view model.
                    tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("POTapped", source: FindViewModel()));
                    orderGrid.GestureRecognizers.Add(tap);

                    var statusGrid = new Grid
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End
                    };
                    // Spanning all three columns of row 0 with End alignment pushes the badge to
                    // the right edge of the row.
                    Grid.SetColumnSpan(statusGrid, 3);

                    // The badge and label share one grid cell, so the box is drawn behind the
                    // text. A radius of 7 is about half the 15 height, which rounds the ends into
                    // a pill.
                    var statusBadge = new BoxView
                    {
                        HeightRequest = 15,
                        CornerRadius = new CornerRadius(7)
                    };
                    statusBadge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusColorDisplay"));
                    statusGrid.Children.Add(statusBadge);

                    var statusLabel = new Label
                    {
                        FontSize = 10,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.NoWrap,
                        Padding = new Thickness(20, 0, 20, 0),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    statusLabel.SetBinding(Label.TextProperty, new Binding("StatusNameDisplay"));
                    // Text colour is derived from the same status colour through the converter, so
                    // the label stays readable on whatever colour the badge gets.
                    statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColorDisplay", converter: (IValueConverter)FindTemplateResource("ColorContrastConverter")));
                    statusGrid.Children.Add(statusLabel);
                    orderGrid.Children.Add(statusGrid);

                    var codeGrid = new Grid
                    {
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Star }
                        },
                        VerticalOptions = LayoutOptions.Center,
                        RowSpacing = -2.5
                    };
                    // Spanning rows 1 and 2 gives the code block 48 units of height in column 0,
                    // beside the supplier name.
                    Grid.SetRowSpan(codeGrid, 2);
                    Grid.SetRow(codeGrid, 1);
                    Grid.SetColumn(codeGrid, 0);

                    var codeLabel = new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        TextColor = (Color)FindTemplateResource("Primary"),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 8.5
                    };
                    codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                    codeGrid.Children.Add(codeLabel);

                    // The string is turned into an image source by the implicit conversion of
                    // ImageSource.
                    var orderIcon = new Image { Source = "ic_newPurchase" };
                    Grid.SetRow(orderIcon, 1);
                    codeGrid.Children.Add(orderIcon);
                    orderGrid.Children.Add(codeGrid);

                    var supplierLabel = new Label
                    {
                        FontSize = 15,
                        TextColor = Color.DimGray,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        MaxLines = 2,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // Two-step path; if Supplier is null, the binding yields no value and the
                    // label stays empty.
                    supplierLabel.SetBinding(Label.TextProperty, new Binding("Supplier.RegisteredName"));
                    Grid.SetColumn(supplierLabel, 1);
                    // Spans the same two 24-unit rows as the code block, leaving room for the two
                    // character-wrapped lines allowed above.
                    Grid.SetRowSpan(supplierLabel, 2);
                    Grid.SetRow(supplierLabel, 1);
                    orderGrid.Children.Add(supplierLabel);

                    var dateLabel = new Label
                    {
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.End,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.DimGray
                    };
                    dateLabel.SetBinding(Label.TextProperty, new Binding("DateToDisplay"));
                    // Date sits in row 1 and amount in row 2 of the right-hand column, one above
                    // the other.
                    Grid.SetColumn(dateLabel, 2);
                    Grid.SetRow(dateLabel, 1);
                    orderGrid.Children.Add(dateLabel);

                    var amountLabel = new Label
                    {
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.End,
                        TextColor = (Color)FindTemplateResource("Primary"),
                        FontAttributes = FontAttributes.Bold
                    };
                    amountLabel.SetBinding(Label.TextProperty, new Binding("AmountToDisplay"));
                    Grid.SetColumn(amountLabel, 2);
                    Grid.SetRow(amountLabel, 2);
                    orderGrid.Children.Add(amountLabel);

                    // Placed in the 1-unit row 3 across all columns. The -10 horizontal margins
                    // stretch it past the grid's 4-unit padding so it reaches wider than the row
                    // content.
                    var separator = new BoxView
                    {
                        CornerRadius = new CornerRadius(10),
                        BackgroundColor = Color.LightGray,
                        Margin = new Thickness(-10, 0, -10, 0)
                    };
                    Grid.SetRow(separator, 3);
                    Grid.SetColumnSpan(separator, 3);
                    orderGrid.Children.Add(separator);

                    root.Children.Add(orderGrid);
                    return root;
                }

                private static RelativeBindingSource FindViewModel() {
                    // Searches upward for the first ancestor whose BindingContext is of this view
                    // model type.
                    return new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(POManagerViewModel));
                }

                /// <summary>
                /// Returns the first match in parentValues order and only then falls back to the
                /// application dictionary. Callers cast the result directly, so a value of the
                /// wrong type fails at the cast.
                /// </summary>
                private object FindTemplateResource(string key) {
                    if (parentValues != null)
                    {
                        foreach (object parent in parentValues)
                        {
                            // Parents that are not visual elements hold no resources and are
                            // passed over.
                            if (parent is VisualElement provider && provider.Resources.TryGetValue(key, out object value))
                                return value;
                        }
                    }
                    // The ResourceDictionary indexer throws KeyNotFoundException when the key is
                    // absent here too.
                    return Application.Current.Resources[key];
                }
            }
        }
    }
}
