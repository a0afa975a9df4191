/*
 * Builds, in code, the two item templates used by the boxes-in-progress page: one for the content
 * of a status tab and one for each box card inside it. The tab template binds its box list,
 * visibility flags and count to the tab's own binding context, whose members are named through
 * GroupedBoxesStates. The same tab template takes its filter list from the nearest ancestor whose
 * binding context is a BoxesInProgressManagerVM. Each card sends taps to that view model's
 * BoxTapped command with the box Id. Both templates read colours and font sizes through
 * FindResource.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.WMS.Packing;
using GEOS.Resources;
using GEOS.ViewModels.WMS.Packing;
using GEOS.Views.WMS.Packing;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Packing
{
    public partial class BoxesInProgressManagerPage : ContentPage
    {
        /// <summary>
        /// Looks a key up in the page's own dictionary first and then in the application
        /// dictionary. The callers cast the result straight to Color, double or IValueConverter, so
        /// a resource of another type throws InvalidCastException when the template is inflated.
        /// </summary>
        private object FindResource(string key)
        {
            // Resources can be null when the page defines none, so that is checked before
            // TryGetValue.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The application dictionary's indexer is used rather than TryGetValue, so a key found
            // in neither dictionary fails here instead of returning null.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Every time the returned template inflates, it builds a new card tree for one box; all
        /// bindings without an explicit source resolve against that box item.
        /// </summary>
        private DataTemplate CreateBoxTemplate()
        {
            return new DataTemplate(() =>
            {
                // Layout: column 0 holds the icons, column 1 holds the number and customer, and
                // column 2 holds the dimensions and weight. Row 0 is the header, rows 1 and 2 are
                // fixed at 24, and row 3 is a one-unit separator line.
                var card = new Grid
                {
                    ColumnSpacing = 4,
                    Padding = new Thickness(4),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = 24 },
                        new RowDefinition { Height = 24 },
                        new RowDefinition { Height = 1 }
                    }
                };
                // The card fades to 35% opacity while it is pressed, as touch feedback.
                card.SetValue(TouchEffect.PressedOpacityProperty, 0.35);

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id"));
                // The command is found by walking up to the first ancestor whose BindingContext is
                // a BoxesInProgressManagerVM. If there is none, Command stays unset and a tap does
                // nothing.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BoxTapped",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BoxesInProgressManagerVM))));
                card.GestureRecognizers.Add(tap);

                // The header spans all three card columns and is pushed to the right edge. Its
                // column 0 holds the quantity pill and column 1 holds the status pill.
                var headerGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.End,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                Grid.SetColumnSpan(headerGrid, 3);

                // A corner radius of 13 on a height of 26 rounds the ends into half circles. The
                // width comes from the box's ItemsQty_ColumnWidht, so the pill can be sized to the
                // quantity text.
                var qtyBackground = new BoxView
                {
                    BackgroundColor = (Color)FindResource("Primary"),
                    HeightRequest = 26,
                    CornerRadius = 13
                };
                qtyBackground.SetBinding(VisualElement.WidthRequestProperty, new Binding("ItemsQty_ColumnWidht"));
                headerGrid.Children.Add(qtyBackground);

                // It sits in the same cell as qtyBackground, column 0 by default, and is added
                // after it, so it draws centred on top of the pill.
                var qtyLabel = new Label
                {
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.NoWrap,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                qtyLabel.SetBinding(Label.TextProperty, new Binding("ItemsQty"));
                headerGrid.Children.Add(qtyLabel);

                // No width is requested, so the Auto column gives this pill the width of the
                // status text plus the label's 20-unit padding on each side, unless the BoxView's
                // own default size is wider.
                var statusBackground = new BoxView
                {
                    HeightRequest = 17,
                    CornerRadius = 7,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                statusBackground.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusBackgroundColor"));
                Grid.SetColumn(statusBackground, 1);
                headerGrid.Children.Add(statusBackground);

                var statusLabel = new Label
                {
                    FontSize = 10,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Padding = new Thickness(20, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                statusLabel.SetBinding(Label.TextProperty, new Binding("StatusString"));
                // The text colour is derived from the same background colour through the contrast
                // converter, so the text stays readable whatever status colour the box reports.
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusBackgroundColor",
                    converter: (IValueConverter)FindResource("ColorContrastConverter")));
                Grid.SetColumn(statusLabel, 1);
                headerGrid.Children.Add(statusLabel);

                card.Children.Add(headerGrid);

                // Row heights are 5 + 5 + 42.5, with two gaps of 3, which adds up to 58.5.
                // EndAndExpand keeps this block at the bottom of rows 0 to 2, which it spans.
                var iconGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(0, 0, 4, 0),
                    RowSpacing = 3,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 5 },
                        new RowDefinition { Height = 5 },
                        new RowDefinition { Height = 42.5 }
                    }
                };
                Grid.SetRow(iconGrid, 0);
                Grid.SetRowSpan(iconGrid, 3);

                var stackableBar = new BoxView
                {
                    WidthRequest = 15,
                    CornerRadius = 2,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The colour of the small top bar comes from BoxIsStackableColor.
                stackableBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BoxIsStackableColor"));
                iconGrid.Children.Add(stackableBar);

                var shadowBar = new BoxView
                {
                    BackgroundColor = Color.White,
                    WidthRequest = 15,
                    CornerRadius = 2,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The white second bar gets a black shadow with radius 2 and full opacity, so it
                // shows as an outlined bar under the stackable one.
                shadowBar.SetValue(ShadowEffect.RadiusProperty, 2d);
                shadowBar.SetValue(ShadowEffect.OpacityProperty, 1d);
                shadowBar.SetValue(ShadowEffect.ColorProperty, Color.Black);
                Grid.SetRow(shadowBar, 1);
                iconGrid.Children.Add(shadowBar);

                var statusIcon = new Image();
                statusIcon.SetBinding(Image.SourceProperty, new Binding("BoxIconStatus"));
                Grid.SetRow(statusIcon, 2);
                iconGrid.Children.Add(statusIcon);

                card.Children.Add(iconGrid);

                // Shares the fontBoxes size with the plant name and the tab's count label.
                var numberLabel = new Label
                {
                    FontSize = (double)FindResource("fontBoxes"),
                    FontAttributes = FontAttributes.Bold
                };
                numberLabel.SetBinding(Label.TextProperty, new Binding("Number"));
                Grid.SetRow(numberLabel, 1);
                Grid.SetColumn(numberLabel, 1);
                card.Children.Add(numberLabel);

                // A fixed 24-unit column holds the country flag, and the plant name takes the
                // rest. TailTruncation cuts long names instead of letting them widen the card.
                var customerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 24 },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                Grid.SetRow(customerGrid, 2);
                Grid.SetColumn(customerGrid, 1);

                var flagImage = new Image
                {
                    HeightRequest = 24,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                flagImage.SetBinding(Image.SourceProperty, new Binding("CustomerCountry_Flag"));
                customerGrid.Children.Add(flagImage);

                var plantLabel = new Label
                {
                    FontSize = (double)FindResource("fontBoxes"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                };
                plantLabel.SetBinding(Label.TextProperty, new Binding("CustomerPlant"));
                Grid.SetColumn(plantLabel, 1);
                customerGrid.Children.Add(plantLabel);

                card.Children.Add(customerGrid);

                // The dimensions text and its fixed icon sit on the right of row 1.
                var dimensionsStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(dimensionsStack, 1);
                Grid.SetColumn(dimensionsStack, 2);

                var dimensionsLabel = new Label { VerticalOptions = LayoutOptions.Center };
                dimensionsLabel.SetBinding(Label.TextProperty, new Binding("Dimensions_LxWxH"));
                dimensionsStack.Children.Add(dimensionsLabel);

                dimensionsStack.Children.Add(new Image
                {
                    Source = "ic_boxDimensions.png",
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 22,
                    HeightRequest = 22
                });

                card.Children.Add(dimensionsStack);

                var weightStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(weightStack, 2);
                Grid.SetColumn(weightStack, 2);

                // The weight uses the theme's Primary colour in bold, the same colour as the
                // quantity pill.
                var weightLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)FindResource("Primary")
                };
                weightLabel.SetBinding(Label.TextProperty, new Binding("Weight"));
                weightStack.Children.Add(weightLabel);

                weightStack.Children.Add(new Image
                {
                    Source = "ic_weight.png",
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    HeightRequest = 20
                });

                card.Children.Add(weightStack);

                // Row 3 has a height of 1, so this draws a thin line across all three columns
                // under each card.
                var separator = new BoxView { BackgroundColor = Color.LightGray };
                Grid.SetRow(separator, 3);
                Grid.SetColumnSpan(separator, 3);
                card.Children.Add(separator);

                return card;
            });
        }

        /// <summary>
        /// Content of one status tab: the active filter chips, the group's boxes as cards, or a
        /// message when none is left, and the count of boxes.
        /// </summary>
        private DataTemplate CreateBoxesTabTemplate()
        {
            // The factory runs once for each tab that is shown. Each run builds its own card
            // template through CreateBoxTemplate.
            return new DataTemplate(() =>
            {
                var content = new StackLayout
                {
                    Padding = new Thickness(10, 10, 10, 5)
                };

                // Wrap lets the filter chips flow onto more lines when they don't fit across the
                // width.
                var filtersLayout = new FlexLayout
                {
                    Direction = FlexDirection.Row,
                    Wrap = FlexWrap.Wrap,
                    JustifyContent = FlexJustify.Start
                };
                // FiltersList is taken from the page view model rather than from the tab's group,
                // so every tab shows the same chips.
                filtersLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(BoxesInProgressManagerVM.FiltersList),
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(BoxesInProgressManagerVM))));
                BindableLayout.SetItemTemplate(filtersLayout, CreateFilterBallonTemplate());
                content.Children.Add(filtersLayout);

                var boxesView = new CollectionView
                {
                    ItemTemplate = CreateBoxTemplate()
                };
                // These bindings have no source, so they resolve against the tab's binding
                // context, which carries the GroupedBoxesStates members.
                boxesView.SetBinding(ItemsView.ItemsSourceProperty, nameof(GroupedBoxesStates.BoxesToDisplay));
                boxesView.SetBinding(VisualElement.IsVisibleProperty, nameof(GroupedBoxesStates.HaveBoxesToDisplay));
                content.Children.Add(boxesView);

                // The text is read from AppResources once, when the template inflates, and is not
                // bound.
                var noBoxesLabel = new Label
                {
                    Text = AppResources.NoBoxesToShow,
                    TextColor = (Color)FindResource("TextBoxsColor"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 20, 0, 0)
                };
                // The list and this message each follow their own flag, HaveBoxesToDisplay and
                // NoBoxesToDisplay, rather than one value and its negation.
                noBoxesLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(GroupedBoxesStates.NoBoxesToDisplay));
                content.Children.Add(noBoxesLabel);

                // EndAndExpand pushes the count to the bottom of the tab's stack, under the list
                // or the message.
                var countLabel = new Label
                {
                    TextColor = (Color)FindResource("Secondary"),
                    FontSize = (double)FindResource("fontBoxes"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                countLabel.SetBinding(Label.TextProperty, nameof(GroupedBoxesStates.BoxesCount));
                content.Children.Add(countLabel);

                return content;
            });
        }
    }
}
