/*
 * Builds, in code, the view for one article cell of the catalogue. It is a grid holding a
 * discontinued banner, an image, the reference, the description, a stock badge and a separator,
 * each bound to a property of the cell's binding context. A tap anywhere on the cell sends that
 * binding context to the ArticleClicked command of the nearest ancestor whose binding context is a
 * WMS_ArticlesCatalogueViewModel. Nothing here sets a binding context, so the bindings resolve
 * only once the view is given an item.
 */
using GEOS.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.WMS.Articles;
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;

namespace GEOS.Views.WMS.Articles
{
    public partial class WMS_ArticlesCatalogue : ContentPage
    {
        /// <summary>
        /// Each call builds a new, independent tree of views, so no element is shared between
        /// cells.
        /// </summary>
        static View LoadArticleTemplate()
        {
            // Row 0 holds the banner and row 1 the image, fixed at 220 to match its HeightRequest.
            // Row 2 holds the reference, row 3 the description and badge, and row 4 the separator.
            // Column 0 stretches while column 1 sizes to the badge.
            var articleGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(220) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(10) }
                },
                RowSpacing = 2.5,
                Padding = new Thickness(10, 0, 10, 10)
            };
            // While pressed, the whole cell drops to half opacity as touch feedback.
            TouchEffect.SetPressedOpacity(articleGrid, 0.5);

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            // FindAncestorBindingContext walks up the visual tree to the first ancestor whose
            // BindingContext is the catalogue view model. This lets the command live on the page's
            // view model while the cell's own context is the article.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ArticleClicked",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(WMS_ArticlesCatalogueViewModel))));
            articleGrid.GestureRecognizers.Add(tapGesture);

            var discontinuedGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(25) } }
            };
            Grid.SetColumnSpan(discontinuedGrid, 2);
            // The banner spans both columns and appears only when IsNotActive is true.
            discontinuedGrid.SetBinding(VisualElement.IsVisibleProperty, "IsNotActive");

            var discontinuedFrame = new Frame
            {
                BackgroundColor = Color.DarkGray,
                CornerRadius = 5,
                HasShadow = false
            };

            var discontinuedLabel = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // The translate extension is asked directly for its binding, with no service provider,
            // so the text follows the translation for the key "Discontinued".
            discontinuedLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "Discontinued" }).ProvideValue(null));
            // A dynamic resource keeps the font size in step if that resource changes at runtime.
            discontinuedLabel.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
            // Negative top margins pull the text up inside the 25-unit banner row. Platforms other
            // than Android and iOS keep the default margin.
            if (Device.RuntimePlatform == Device.Android)
                discontinuedLabel.Margin = new Thickness(0, -18.5, 0, -2);
            else if (Device.RuntimePlatform == Device.iOS)
                discontinuedLabel.Margin = new Thickness(0, -16, 0, -2);

            discontinuedFrame.Content = discontinuedLabel;
            discontinuedGrid.Children.Add(discontinuedFrame);
            articleGrid.Children.Add(discontinuedGrid);

            // The placeholder shows while the bound image loads, and AspectFit keeps the whole
            // image visible within the 220-unit row.
            var articleImage = new CachedImage
            {
                HeightRequest = 220,
                LoadingPlaceholder = "empty.jpg",
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 0, 5)
            };
            Grid.SetColumnSpan(articleImage, 2);
            Grid.SetRow(articleImage, 1);
            articleImage.SetBinding(CachedImage.SourceProperty, "MainImageToDisplay");
            articleGrid.Children.Add(articleImage);

            var referenceLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(referenceLabel, 2);
            referenceLabel.SetBinding(Label.TextProperty, "Reference");
            articleGrid.Children.Add(referenceLabel);

            var descriptionLabel = new Label();
            Grid.SetRow(descriptionLabel, 3);
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            articleGrid.Children.Add(descriptionLabel);

            var stockGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 35
            };
            // The badge shares row 3 with the description but sits in column 1, pinned to the top
            // at 35 units high.
            Grid.SetRow(stockGrid, 3);
            Grid.SetColumn(stockGrid, 1);

            // The coloured box is added before the quantity label, so the label draws on top of
            // it.
            var stockBox = new BoxView { CornerRadius = new CornerRadius(10) };
            stockBox.SetBinding(VisualElement.BackgroundColorProperty, "StockColor");
            stockGrid.Children.Add(stockBox);

            var quantityLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 0, 20, 0)
            };
            quantityLabel.SetBinding(Label.TextProperty, "Quantity");
            stockGrid.Children.Add(quantityLabel);
            articleGrid.Children.Add(stockGrid);

            var separator = new BoxView
            {
                BackgroundColor = Color.LightGray,
                HeightRequest = 0.5,
                VerticalOptions = LayoutOptions.End
            };
            // The 0.5-unit line sits at the bottom of the 10-unit last row and spans both columns.
            Grid.SetRow(separator, 4);
            Grid.SetColumnSpan(separator, 2);
            articleGrid.Children.Add(separator);

            return articleGrid;
        }

    }
}
