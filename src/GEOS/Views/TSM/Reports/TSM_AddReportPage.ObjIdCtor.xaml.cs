/*
 * Builds a page for adding a report whose view model is created with the page and later given the
 * object id held in SelectedobjId. The constructor installs the view model first. When the page
 * gets a parent, the id is copied into it. A private helper builds an item template that shows a
 * round badge, a cached image and a name for each EnumeratedItem.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using GEOS.Behaviors;
using GEOS.Models;
using GEOS.Resources.l18n;
using GEOS.Services;
using GEOS.ViewModels.TSM.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_AddReportPage : ContentPage
    {
        public string SelectedobjId { get; set; }

        public TSM_AddReportPage()
        {
            // Setting the view model before InitializeComponent means bindings made while the XAML
            // loads already see it.
            BindingContext = new TSM_AddReportPagevm();

            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);
        }

        /// <summary>
        /// SelectedobjId must be set before the page is given a parent, since this is the only
        /// place it is copied into the view model; later changes are not passed on.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            ((TSM_AddReportPagevm)BindingContext).ObjId = this.SelectedobjId;

        }

        private static DataTemplate CreateEnumeratedItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(4, 2, 4, 2)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // A corner radius of 13 is half the 26-unit size, so the box draws as a circle.
                var badge = new BoxView
                {
                    BackgroundColor = (Color)Application.Current.Resources["Primary"],
                    HeightRequest = 26,
                    WidthRequest = 26,
                    CornerRadius = new CornerRadius(13),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                grid.Children.Add(badge);

                // No column is set, so the image sits in column 0 over the badge, drawn on top
                // because it is added later.
                var image = new CachedImage
                {
                    LoadingPlaceholder = ImageSource.FromFile("ic_userDefault.png"),
                    Aspect = Aspect.AspectFit
                };
                image.SetBinding(CachedImage.SourceProperty, nameof(EnumeratedItem.ImageURL));
                grid.Children.Add(image);

                var name = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                name.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                // Column 1 is the star column, so the name takes whatever width is left after the
                // 28-unit badge column.
                Grid.SetColumn(name, 1);
                grid.Children.Add(name);

                return grid;
            });
        }
    }
}
