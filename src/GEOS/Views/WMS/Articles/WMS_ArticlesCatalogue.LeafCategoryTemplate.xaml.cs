/*
 * Builds in code the row template for sub-category items: an indented, word-wrapped label that
 * shows the item's display name, dims when pressed, and on a single tap runs the page view model's
 * CategoryClicked command with the row's item as its parameter.
 */
using GEOS.Models.PCM;
using GEOS.ViewModels.WMS.Articles;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles
{
    public partial class WMS_ArticlesCatalogue : ContentPage
    {
        private DataTemplate CreateSubCategoryTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(32.5, 3.5, 0, 3.5)
                };
                label.SetBinding(Label.TextProperty, nameof(CategorySales.NameToDisplay));
                label.SetValue(TouchEffect.PressedOpacityProperty, 0.2);

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The row's own binding context is the item, so the command is looked up on the
                // nearest ancestor whose binding context is the catalogue view model.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("CategoryClicked",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(WMS_ArticlesCatalogueViewModel))));
                // A "." path binds the whole item, not one of its properties.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                label.GestureRecognizers.Add(tap);

                return label;
            });
        }
    }
}
