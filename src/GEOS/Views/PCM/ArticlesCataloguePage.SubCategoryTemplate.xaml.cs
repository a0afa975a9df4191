/*
 * Builds, in code, the data template for one catalogue category entry, rendering its
 * sub-categories with a template supplied by the caller. Each entry shows an expandable header
 * (arrow, bold name, nested list) when Have3SubCategory is true, and a plain label when IsEndPoint
 * is true. Taps on either part run the CategoryClicked command of the enclosing
 * ArticlesCatalogueViewModel, passing the tapped item. Colours are looked up in page resources
 * before application resources.
 */
using GEOS.ViewModels.PCM.Articles;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM
{
    public partial class ArticlesCataloguePage : ContentPage
    {
        /// <summary>
        /// The template builds a fresh view tree for each item, and subCategoryItemTemplate is used
        /// for every nested list, so that template decides how the sub-categories look.
        /// </summary>
        private DataTemplate CreateSubCategoryTemplate(DataTemplate subCategoryItemTemplate)
        {
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    Padding = new Thickness(2.5),
                    Margin = new Thickness(27.5, 3.5, 0d, 3.5)
                };

                var categoryGrid = new Grid
                {
                    RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, auto")
                };
                categoryGrid.SetBinding(VisualElement.IsVisibleProperty, "Have3SubCategory");

                var headerGrid = new Grid
                {
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto,*")
                };

                var headerTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                headerTap.SetBinding(TapGestureRecognizer.CommandProperty, CreateCategoryClickedBinding());
                // "." binds the parameter to the item itself, so the command receives the category
                // object rather than the view model.
                headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                headerTap.SetValue(TouchEffect.PressedOpacityProperty, 0.2);
                headerGrid.GestureRecognizers.Add(headerTap);

                var arrowImage = new Image
                {
                    WidthRequest = 25d,
                    HeightRequest = 25d
                };
                arrowImage.SetBinding(Image.SourceProperty, "ArrowSource");
                Grid.SetColumn(arrowImage, 0);
                headerGrid.Children.Add(arrowImage);

                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = GetResourceColor("Secondary")
                };
                nameLabel.SetBinding(Label.TextProperty, "NameToDisplay");
                Grid.SetColumn(nameLabel, 1);
                headerGrid.Children.Add(nameLabel);

                categoryGrid.Children.Add(headerGrid);

                var subCategoriesLayout = new StackLayout();
                Grid.SetRow(subCategoriesLayout, 1);
                // The nested list is shown only while IsExpanded is true, and its rows come from
                // SubCategories.
                subCategoriesLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
                subCategoriesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "SubCategories");
                BindableLayout.SetItemTemplate(subCategoriesLayout, subCategoryItemTemplate);
                categoryGrid.Children.Add(subCategoriesLayout);

                container.Children.Add(categoryGrid);

                // This label binds its visibility independently of the header grid, so the two
                // flags decide separately whether each part is shown.
                var endPointLabel = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = new Thickness(4d, 0d, 0d, 0d),
                    VerticalTextAlignment = TextAlignment.Center
                };
                endPointLabel.SetBinding(Label.TextProperty, "NameToDisplay");
                endPointLabel.SetBinding(VisualElement.IsVisibleProperty, "IsEndPoint");
                endPointLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.2);

                var endPointTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                endPointTap.SetBinding(TapGestureRecognizer.CommandProperty, CreateCategoryClickedBinding());
                endPointTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                endPointLabel.GestureRecognizers.Add(endPointTap);

                container.Children.Add(endPointLabel);

                return container;
            });
        }

        /// <summary>
        /// The item's own binding context is the category, so the binding walks up the visual tree
        /// to the nearest ancestor whose BindingContext is an ArticlesCatalogueViewModel. Each call
        /// returns a new Binding, one for each tap recognizer.
        /// </summary>
        private static Binding CreateCategoryClickedBinding()
        {
            return new Binding("CategoryClicked",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ArticlesCatalogueViewModel)));
        }

        private Color GetResourceColor(string key)
        {
            // Page-level resources take precedence over application ones, and the cast assumes
            // that the stored value is a Color.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Color)value;
            // When the page has no such key, the colour comes from the application-wide
            // dictionary.
            return (Color)Application.Current.Resources[key];
        }
    }
}
