/*
 * Builds, in code, the item templates for the purchase-order info page and the resource lookup
 * they depend on. The currency template shows each currency's image beside its code. The
 * order-line template stacks an article layout and a comment layout in one cell, and each item's
 * IsNotComment and IsComment flags decide which one shows. Values that belong to the whole page,
 * such as the conversion flag and the tap command, are bound to the ancestor InfoPOViewModel
 * rather than to the item. Colours and font sizes are taken from FindResource each time a row is
 * built, so those keys must already be defined when the list renders.
 */
using Xamarin.Forms;
using GEOS.Models;
using GEOS.Models.SRM;
using GEOS.ViewModels.SRM;

namespace GEOS.Views.SRM
{
    public partial class InfoPOPage : ContentPage
    {
        private DataTemplate CreateCurrencyItemTemplate()
        {
            // The factory delegate runs once for each item the template realizes, so every row
            // gets its own grid and controls bound to that item's CurrencyItem context.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(33) });
                // The fixed 50-unit column leaves 10 units on each side of the 30-unit image,
                // which is centred inside it.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Image image = new Image
                {
                    WidthRequest = 30d,
                    HeightRequest = 30d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                Label label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
                // The result of FindResource is cast directly, so the key must exist in the page
                // or application resources and hold a value of the cast type.
                label.FontSize = (double)FindResource("dropDownItemFontSize");
                label.TextColor = (Color)FindResource("TextBoxsColor");
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.Center;
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        /// <summary>
        /// One order line: reference, description, quantity, unit price and totals, with the
        /// discount badge and line when the line has a discount; a comment line shows only its
        /// text. A tap on an article line runs RowTapped of the page's view model.
        /// </summary>
        private object LoadInfoPOTemplate()
        {
            // No rows or columns are defined, so lineGrid and commentGrid both sit in the single
            // cell and overlap. Their IsNotComment and IsComment bindings are what show one layout
            // at a time.
            var itemGrid = new Grid
            {
                Padding = new Thickness(2, 2, 4, 2)
            };

            var lineGrid = new Grid();
            // Column 0 stretches to fit the text and column 1 sizes to the numbers. Row 0 holds
            // the badge, row 1 the reference and price, row 2 the description and totals, and row
            // 3 is a 1-unit separator.
            lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            lineGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lineGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lineGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            lineGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            // IsVisibleProperty here is the inherited static VisualElement.IsVisibleProperty, so
            // it applies to any view even though it is reached through the page class.
            lineGrid.SetBinding(IsVisibleProperty, nameof(ItemInfoToDisplay.IsNotComment));

            // Discount label
            var discountGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 2.5, 0, -3.5)
            };
            // Spanning both columns with HorizontalOptions End pins the badge to the right edge of
            // row 0. The negative bottom margin pulls it toward the reference row.
            Grid.SetColumnSpan(discountGrid, 2);
            discountGrid.SetBinding(IsVisibleProperty, nameof(ItemInfoToDisplay.HaveDiscount));
            // The BoxView has no width request and fills the badge grid, whose width comes from
            // the label. With 20 units of padding on each side, the red pill is the text width
            // plus 40.
            discountGrid.Children.Add(new BoxView
            {
                BackgroundColor = Color.Red,
                HeightRequest = 15,
                CornerRadius = new CornerRadius(7)
            });
            var discountLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap,
                Padding = new Thickness(20, 0, 20, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            discountLabel.SetBinding(Label.TextProperty, nameof(ItemInfoToDisplay.DiscountPercentage));
            discountGrid.Children.Add(discountLabel);
            lineGrid.Children.Add(discountGrid);

            // Reference and description
            var referenceLabel = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // A string path is used because nameof cannot express the nested Articles.Reference
            // member of the item.
            referenceLabel.SetBinding(Label.TextProperty, "Articles.Reference");
            Grid.SetRow(referenceLabel, 1);
            lineGrid.Children.Add(referenceLabel);

            var descriptionLabel = new Label
            {
                FontSize = 13,
                TextColor = Color.DimGray
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Articles.Description");
            Grid.SetRow(descriptionLabel, 2);
            lineGrid.Children.Add(descriptionLabel);

            // Price and quantity
            var priceGrid = new Grid
            {
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Both columns size to their content and ColumnSpacing is 0, so the quantity and unit
            // price abut in row 1, column 1.
            priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetRow(priceGrid, 1);
            Grid.SetColumn(priceGrid, 1);
            var quantityLabel = new Label
            {
                TextColor = (Color)FindResource("TextBoxsColor"),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End
            };
            quantityLabel.SetBinding(Label.TextProperty, nameof(ItemInfoToDisplay.Qty));
            priceGrid.Children.Add(quantityLabel);
            var unitPriceLabel = new Label
            {
                TextColor = (Color)FindResource("TextBoxsColor"),
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            unitPriceLabel.SetBinding(Label.TextProperty, nameof(ItemInfoToDisplay.UnitPrice));
            Grid.SetColumn(unitPriceLabel, 1);
            priceGrid.Children.Add(unitPriceLabel);
            lineGrid.Children.Add(priceGrid);

            // Discount line and total price line
            var totalsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(totalsLayout, 2);
            Grid.SetColumn(totalsLayout, 1);
            var totalDiscountLabel = new Label
            {
                FontSize = 14,
                Margin = new Thickness(0, -5, 0, -5),
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.End
            };
            totalDiscountLabel.SetBinding(IsVisibleProperty, nameof(ItemInfoToDisplay.HaveDiscount));
            totalDiscountLabel.SetBinding(Label.TextProperty, nameof(ItemInfoToDisplay.TotalDiscount));
            totalsLayout.Children.Add(totalDiscountLabel);
            var totalPriceLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindResource("Primary"),
                HorizontalOptions = LayoutOptions.End
            };
            totalPriceLabel.SetBinding(Label.TextProperty, nameof(ItemInfoToDisplay.TotalPrice));
            totalsLayout.Children.Add(totalPriceLabel);
            var totalConvertedLabel = new Label
            {
                Margin = new Thickness(0, -10, 0, 0),
                FontSize = 12,
                TextColor = (Color)FindResource("Secondary"),
                HorizontalOptions = LayoutOptions.End
            };
            totalConvertedLabel.SetBinding(Label.TextProperty, nameof(ItemInfoToDisplay.TotalPriceConverted));
            // ConversionVisible is read from the nearest ancestor whose BindingContext is an
            // InfoPOViewModel. One page-level flag therefore shows or hides the converted total on
            // every line.
            totalConvertedLabel.SetBinding(IsVisibleProperty, new Binding(nameof(InfoPOViewModel.ConversionVisible),
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(InfoPOViewModel))));
            totalsLayout.Children.Add(totalConvertedLabel);
            lineGrid.Children.Add(totalsLayout);

            // Edge line
            var edgeLine = new BoxView
            {
                CornerRadius = new CornerRadius(10),
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(-10, 0, -10, 0)
            };
            Grid.SetRow(edgeLine, 3);
            Grid.SetColumnSpan(edgeLine, 2);
            lineGrid.Children.Add(edgeLine);

            var rowTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // RowTapped is also bound through the ancestor view model, because the item itself
            // does not carry the command.
            rowTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(InfoPOViewModel.RowTapped),
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(InfoPOViewModel))));
            // The "." path passes the whole item bound to the row as the command parameter.
            rowTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            // The recognizer is attached only to lineGrid, so comment lines do not react to taps.
            lineGrid.GestureRecognizers.Add(rowTap);
            itemGrid.Children.Add(lineGrid);

            // Comment label
            var commentGrid = new Grid();
            // The Auto row holds the text and the 1-unit row draws the same separator as article
            // lines, so comments match the list's spacing.
            commentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            commentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            commentGrid.SetBinding(IsVisibleProperty, nameof(ItemInfoToDisplay.IsComment));
            var commentLabel = new Label
            {
                BackgroundColor = Color.FromHex("#ECECEC"),
                FontSize = 14,
                FontAttributes = FontAttributes.Italic,
                TextColor = (Color)FindResource("TextBoxsColor"),
                Margin = new Thickness(0, 0, 0, -2.5)
            };
            // A comment line has no separate text field here, so it reuses the article
            // description.
            commentLabel.SetBinding(Label.TextProperty, "Articles.Description");
            commentGrid.Children.Add(commentLabel);
            var commentLine = new BoxView
            {
                CornerRadius = new CornerRadius(10),
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(-10, 0, -10, 0)
            };
            Grid.SetRow(commentLine, 1);
            commentGrid.Children.Add(commentLine);
            itemGrid.Children.Add(commentGrid);

            return itemGrid;
        }

        /// <summary>
        /// Looks up the page dictionary first, so a page-level key overrides an application-level
        /// key with the same name. It returns null when neither dictionary contains the key or when
        /// Application.Current is null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
