/*
 * Builds in code the view for one filter balloon: a rounded pill that shows a filter value, with a
 * close icon that asks the page's view model to remove that filter. The view takes a FilterBallon
 * item as its binding context, and the close tap passes that item to RemoveFromFilter on the
 * nearest SitesManagerViewModel ancestor context. Colours are resolved by FindStaticResource.
 */
using GEOS.Models;
using GEOS.ViewModels.CRM.Sites;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace GEOS.Views.CRM.Sites {
    
    
    public partial class SitesManager : ContentPage {
        private View CreateFilterBallonView() {
            Grid grid = new Grid {
                Margin = new Thickness(0D, 0D, 5D, 5D),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(28D) }
                }
            };

            BoxView background = new BoxView {
                BackgroundColor = (Color)FindStaticResource("Primary"),
                CornerRadius = new CornerRadius(12D)
            };
            // The background spans both columns so the pill sits behind both the label and the
            // close icon.
            Grid.SetColumnSpan(background, 2);
            grid.Children.Add(background);

            Label valueLabel = new Label {
                TextColor = Color.White,
                Margin = new Thickness(12.5D, 0D, 2.5D, 0D),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // This path is resolved against the FilterBallon item that is the template's binding
            // context.
            valueLabel.SetBinding(Label.TextProperty, nameof(FilterBallon.ValueToDisplay));
            grid.Children.Add(valueLabel);

            Image closeImage = new Image {
                Source = ImageSource.FromFile("ic_closeWhite.png"),
                BackgroundColor = Color.Transparent,
                WidthRequest = 14D,
                HeightRequest = 14D,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0D, 0D, 10D, 0D)
            };
            Grid.SetColumn(closeImage, 1);
            // Sets the icon to 20% opacity while pressed, through the toolkit's touch effect.
            closeImage.SetValue(TouchEffect.PressedOpacityProperty, 0.2D);

            TapGestureRecognizer removeTap = new TapGestureRecognizer();
            // The "." path binds the whole binding context, so the command receives the balloon
            // item itself.
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            // The command is found by walking up to an ancestor whose binding context is a
            // SitesManagerViewModel, because the balloon item does not carry it.
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("RemoveFromFilter", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SitesManagerViewModel))));
            closeImage.GestureRecognizers.Add(removeTap);
            grid.Children.Add(closeImage);

            return grid;
        }

        private object FindStaticResource(string key) {
            // A resource on this page takes precedence over an application-level resource with the
            // same key.
            if (Resources != null && Resources.TryGetValue(key, out object value)) {
                return value;
            }
            // If the key is in neither dictionary, this indexer throws rather than returning null.
            return Application.Current.Resources[key];
        }
    }
}
