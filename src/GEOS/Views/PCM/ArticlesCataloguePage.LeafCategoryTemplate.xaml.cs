/*
 * Builds the row template for a leaf category list, where each row is a wrapped label showing an
 * item's display name and a single tap runs the catalogue view model's category command with that
 * item.
 */
using GEOS.Models.PCM;
using GEOS.ViewModels.PCM.Articles;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace GEOS.Views.PCM {
    public partial class ArticlesCataloguePage : ContentPage {
        private static DataTemplate CreateSubCategoryTemplate() {
            return new DataTemplate(() => {
                Label label = new Label {
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(32.5, 3.5, 0.0, 3.5)
                };
                label.SetBinding(Label.TextProperty, "NameToDisplay");
                TouchEffect.SetPressedOpacity(label, 0.2);

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer {
                    NumberOfTapsRequired = 1
                };
                // The row's binding context is the item, so the command is looked up on the
                // nearest ancestor whose context is an ArticlesCatalogueViewModel.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("CategoryClicked",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ArticlesCatalogueViewModel))));
                // "." passes the whole bound item as the parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                label.GestureRecognizers.Add(tapGestureRecognizer);

                return label;
            });
        }
    }
}
