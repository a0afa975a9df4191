/*
 * Builds in code the item template for the article catalogue list, where each item is a grid
 * showing a discontinued badge, the main image, the reference, the translated name and the price.
 * Each of these is bound to a property of the item's article. A single tap on the grid runs the
 * ArticleClicked command of the nearest ancestor ArticlesCatalogueViewModel, with the item itself
 * as the parameter. The template's factory builds a fresh set of controls and a fresh gesture each
 * time the list asks for a new item view.
 */
using GEOS.ViewModels.PCM.Articles;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM
{
    public partial class ArticlesCataloguePage : ContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // Column 0 takes the remaining width and column 1 only what the price needs. The
                // rows hold the badge, a fixed 220-unit image, the reference, the name beside the
                // price, and a 10-unit spacer that holds the separator.
                Grid grid = new Grid {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(1.0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength(220) },
                        new RowDefinition { Height = new GridLength(1.0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength(1.0, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength(10) }
                    },
                    RowSpacing = 2.5f,
                    Padding = new Thickness(10, 0, 10, 10),
                };
                Xamarin.CommunityToolkit.Effects.TouchEffect.SetPressedOpacity(grid, 0.5);

                TapGestureRecognizer tapGesture = new TapGestureRecognizer {
                    NumberOfTapsRequired = 1,
                };
                // The "." path passes the item's whole binding context, the article, as the
                // command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The item's binding context is the article, so the command is looked up on the
                // first ancestor whose binding context is an ArticlesCatalogueViewModel.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding(nameof(ArticlesCatalogueViewModel.ArticleClicked),
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ArticlesCatalogueViewModel))));
                grid.GestureRecognizers.Add(tapGesture);

                // The resource indexer throws if "dropDownItemFontSize" is absent, and the cast
                // fails if it is not a double. Android and iOS get different negative top margins,
                // and any other platform gets no margin.
                Label priceTitle = new Label {
                    Margin = Device.RuntimePlatform == Device.Android
                        ? new Thickness(0, -18.5, 0, -2)
                        : Device.RuntimePlatform == Device.iOS
                            ? new Thickness(0, -16, 0, -2)
                            : new Thickness(),
                    FontSize = (double)Application.Current.Resources["dropDownItemFontSize"],
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                };
                // The text is the translation for the "Discontinued" key, obtained by calling the
                // extension's ProvideValue without a service provider.
                priceTitle.SetBinding(Label.TextProperty, new TranslateExtension { Text = "Discontinued" }.ProvideValue(null));
                Frame ivaIncFrame = new Frame {
                    Content = priceTitle,
                    BackgroundColor = Color.DarkGray,
                    HasShadow = false,                    
                    CornerRadius = 5
                };
                // The single 25-unit row fixes the badge height. The badge is added without a
                // position, so it sits in row 0, column 0, and spans both columns.
                Grid discontinuedView = new Grid {
                    Children = { ivaIncFrame },
                    RowDefinitions = { new RowDefinition { Height = new GridLength(25) } },
                };
                Grid.SetColumnSpan(discontinuedView, 2);

                // The badge shows only while the article's IsNotActive is true.
                discontinuedView.SetBinding(Grid.IsVisibleProperty, nameof(Models.PCM.Article.IsNotActive));
                grid.Children.Add(discontinuedView);

                Image mainImage = new Image {
                    Aspect = Aspect.AspectFit,
                };
                mainImage.SetBinding(Image.SourceProperty, nameof(Models.PCM.Article.MainImageToDisplay));
                Grid.SetColumnSpan(mainImage, 2);
                // AspectFit scales the whole image to fit inside the 220-unit row across both
                // columns.
                grid.Children.Add(mainImage, 0, 1);

                Label referenceLabel = new Label {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                };
                referenceLabel.SetBinding(Label.TextProperty, nameof(Models.PCM.Article.Reference));
                grid.Children.Add(referenceLabel, 0, 2);

                Label nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(Models.PCM.Article.NameTranslatedToDisplay));
                grid.Children.Add(nameLabel, 0, 3);

                Label priceLabel = new Label {
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)Application.Current.Resources["Primary"],
                };
                priceLabel.SetBinding(Label.TextProperty, nameof(Models.PCM.Article.PriceToDisplay));
                // The price shares row 3 with the name and sits in the auto-width column,
                // end-aligned.
                grid.Children.Add(priceLabel, 1, 3);

                BoxView separator = new BoxView {
                    BackgroundColor = Color.LightGray,
                    HeightRequest = .5,
                    VerticalOptions = LayoutOptions.End,
                };
                Grid.SetColumnSpan(separator, 2);
                // End alignment places the 0.5-unit line at the bottom of the 10-unit spacer row.
                grid.Children.Add(separator, 0, 4);
                return grid;
            });
        }
    }
}
