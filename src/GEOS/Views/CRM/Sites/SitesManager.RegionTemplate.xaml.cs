/*
 * Builds the item template for one region group of sites in code: a wrapping row of filter
 * balloons, a vertical scroll of site rows, and a count label. Each item's binding context is the
 * region group, which supplies the sites and the count. The filters instead bind to the ancestor
 * SitesManagerViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Models.CRM;
using GEOS.Services;
using GEOS.ViewModels.CRM.Sites;

namespace GEOS.Views.CRM.Sites
{
    public partial class SitesManager : ContentPage
    {
        private DataTemplate CreateRegionTemplate()
        {
            // The factory runs once for each item, so every region gets its own set of controls.
            return new DataTemplate(() =>
            {
                var regionLayout = new StackLayout
                {
                    Padding = new Thickness(12.5, 7.5, 15, 2)
                };

                var filtersLayout = new FlexLayout
                {
                    Direction = FlexDirection.Row,
                    Wrap = FlexWrap.Wrap,
                    JustifyContent = FlexJustify.Start
                };
                // The relative source climbs the binding-context chain to the first
                // SitesManagerViewModel, because the item's own context is the region group. As a
                // result, every region shows the same filter list.
                filtersLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FiltersList",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SitesManagerViewModel))));
                BindableLayout.SetItemTemplate(filtersLayout, new DataTemplate(CreateFilterBallonView));

                var filtersContainer = new StackLayout
                {
                    Margin = new Thickness(5, 0, 5, -5)
                };
                filtersContainer.Children.Add(filtersLayout);
                regionLayout.Children.Add(filtersContainer);

                var sitesLayout = new StackLayout();
                sitesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(GroupedSitesByRegion.SitesToDisplay)));
                BindableLayout.SetItemTemplate(sitesLayout, CreateCustomerSitesTemplate());

                var sitesScroll = new ScrollView
                {
                    Orientation = ScrollOrientation.Vertical,
                    Content = sitesLayout
                };
                regionLayout.Children.Add(sitesScroll);

                // The casts require the Secondary resource to hold a Color and fontBoxes to hold a
                // double.
                var countLabel = new Label
                {
                    TextColor = (Color)FindResource("Secondary"),
                    Margin = new Thickness(0, -10, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    FontSize = (double)FindResource("fontBoxes")
                };
                countLabel.SetBinding(Label.TextProperty, new Binding(nameof(GroupedSitesByRegion.SitesCount)));
                regionLayout.Children.Add(countLabel);

                return regionLayout;
            });
        }
    }
}
