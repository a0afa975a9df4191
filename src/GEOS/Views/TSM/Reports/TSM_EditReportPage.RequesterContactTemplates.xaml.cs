/*
 * Builds the row view shared by two item templates: a single 28-unit row whose first 28-wide
 * column stacks a round badge under a cached image, with a text label filling the rest. Each row
 * binds to its item's ImageURL and Namel18N through the row's binding context.
 */
using FFImageLoading.Forms;
using GEOS.Models;
using Xamarin.Forms;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_EditReportPage : ContentPage
    {
        /// <summary>
        /// Each read of this property creates a new DataTemplate, and both templates build
        /// identical rows.
        /// </summary>
        private DataTemplate FirstEnumeratedItemTemplate => new DataTemplate(CreateEnumeratedItemView);

        private DataTemplate SecondEnumeratedItemTemplate => new DataTemplate(CreateEnumeratedItemView);

        private static object CreateEnumeratedItemView()
        {
            var frame = new Grid()
            {
                Padding = new Thickness(4, 2, 4, 2),
                RowDefinitions = {
                               new RowDefinition { Height = new GridLength(28) }
                           },
                ColumnDefinitions = {
                               new ColumnDefinition { Width = new GridLength(28) },
                               new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                           }
            };
            // A corner radius of 13, half the 26 size, turns the box into a circle.
            frame.Children.Add(new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                HeightRequest = 26,
                WidthRequest = 26,
                CornerRadius = 13,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            });

            // The image is added after the box, so it draws over the circle, and the placeholder
            // shows until the bound source loads.
            var image = new CachedImage
            {
                LoadingPlaceholder = "ic_userDefault.png",
                Aspect = Aspect.AspectFit
            };
            image.SetBinding(CachedImage.SourceProperty, nameof(EnumeratedItem.ImageURL));
            frame.Children.Add(image);

            var label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
            // Without this, the label would stay in column 0 and overlap the badge.
            Grid.SetColumn(label, 1);
            frame.Children.Add(label);

            return frame;
        }
    }
}
