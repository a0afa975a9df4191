/*
 * Builds a template for a small round badge with an image drawn over it. The DataTemplate factory
 * creates one per shown item: a grid that stacks a circle, tinted from the "Primary" resource,
 * under a cached image bound to the item's ImageURL.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.Models.TSM.Reports;
using GEOS.Services;
using GEOS.ViewModels.TSM.Reports;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.Views.TSM.Reports
{
    public partial class TSM_ReportsManager : ContentPage
    {
        private static DataTemplate CreateWorkLogImageTemplate()
        {
            // The lambda runs for each item the list shows, so every item gets its own views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.End
                };

                // A corner radius of 10 on a 20 by 20 box gives a full circle.
                var background = new BoxView
                {
                    CornerRadius = 10,
                    HeightRequest = 20,
                    WidthRequest = 20,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Using a dynamic resource lets the circle change colour when "Primary" is
                // replaced at runtime.
                background.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                grid.Children.Add(background);

                // Views in the same grid cell overlap, and the one added later is drawn on top. At
                // 22 by 22, the image sits over the circle and spreads slightly past its 20-unit
                // edge.
                var image = new CachedImage
                {
                    LoadingPlaceholder = "ic_userDefault.png",
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 22,
                    WidthRequest = 22,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // TargetNullValue shows the default icon when ImageURL is null.
                image.SetBinding(CachedImage.SourceProperty, new Binding(nameof(EnumeratedItem.ImageURL))
                {
                    TargetNullValue = "ic_userDefault.png"
                });
                grid.Children.Add(image);

                return grid;
            });
        }
    }
}
