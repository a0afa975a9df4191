/*
 * Builds in code the item template for one category in the articles catalogue. Each item gets a
 * tappable header, with an arrow image and a bold name, and below it a list of subcategories that
 * shows only while the category is expanded. Tapping the header sends the category to the
 * CategoryClicked command on the page view model. The name colour comes from the "Primary"
 * resource.
 */
using GEOS.Models.PCM;
using GEOS.Services;
using GEOS.ViewModels.PCM.Articles;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM
{
    public partial class ArticlesCataloguePage : ContentPage
    {
        private DataTemplate CreateCategoryTemplate()
        {
            // The factory runs once per displayed item, so each category gets its own grid and tap
            // recognizer, bound to that CategorySales item.
            return new DataTemplate(() =>
            {
                var categoryGrid = new Grid
                {
                    Padding = new Thickness(2.5),
                    RowSpacing = 5
                };
                categoryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                categoryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var headerGrid = new Grid();
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var categoryTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The item's own binding context is the category, so the command is looked up on
                // the first ancestor whose binding context is an ArticlesCatalogueViewModel.
                categoryTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("CategoryClicked",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ArticlesCatalogueViewModel))));
                // "." passes the whole bound category as the command parameter.
                categoryTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                categoryTap.SetValue(TouchEffect.PressedOpacityProperty, 0.2);
                headerGrid.GestureRecognizers.Add(categoryTap);

                var arrowImage = new Image
                {
                    WidthRequest = 25,
                    HeightRequest = 25
                };
                arrowImage.SetBinding(VisualElement.IsVisibleProperty, nameof(CategorySales.ShowExpandImage));
                arrowImage.SetBinding(Image.SourceProperty, nameof(CategorySales.ArrowSource));
                headerGrid.Children.Add(arrowImage);

                var nameLabel = new Label
                {
                    TextColor = GetPrimaryColor(),
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(CategorySales.NameToDisplay));
                // Column 1 is the star column, so the name fills the width left beside the
                // auto-sized arrow and wraps when too long.
                Grid.SetColumn(nameLabel, 1);
                headerGrid.Children.Add(nameLabel);

                categoryGrid.Children.Add(headerGrid);

                var subCategoriesLayout = new StackLayout();
                // Row 1 places the subcategories under the header, which stays in the default row
                // 0.
                Grid.SetRow(subCategoriesLayout, 1);
                subCategoriesLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(CategorySales.IsExpanded));
                subCategoriesLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(CategorySales.SubCategories));
                BindableLayout.SetItemTemplate(subCategoriesLayout, CreateSubCategoryTemplate(CreateSubCategoryTemplate()));
                categoryGrid.Children.Add(subCategoriesLayout);

                return categoryGrid;
            });
        }

        private Color GetPrimaryColor()
        {
            // A "Primary" entry in the page's own resources wins; the application-level entry is
            // read only when the page has none.
            if (Resources != null && Resources.TryGetValue("Primary", out object pageColor))
                return (Color)pageColor;
            return (Color)Application.Current.Resources["Primary"];
        }
    }
}
