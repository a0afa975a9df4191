/*
 * Builds a leaves page bound to a new LeaveViewModel and provides a code-built item template. The
 * template shows each enumerated item as a round coloured badge with its image on top and its name
 * beside it, taking colour and font size from page or application resources.
 */
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using GEOS.PageModels.HRM.Leaves;
using GEOS.Models.HRM.Leaves;
using GEOS.Services;
using GEOS.Utilities;
using GEOS.Models;
using GEOS.Models.HRM.Employees;
using Acr.UserDialogs;
using FFImageLoading.Forms;

namespace GEOS.Views.HRM.Leaves
{
	public partial class LeavesManager : ContentPage
	{
		public LeavesManager ()
		{
			InitializeComponent ();
            BindingContext = new LeaveViewModel();

        }

        /// <summary>
        /// A key defined in the page's resources wins; otherwise the application-wide dictionary is
        /// used.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateEnumeratedItemTemplate()
        {
            // The factory runs once per displayed item, so every row gets its own views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5, 3),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 34 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 34 },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // A 32-unit box with corner radius 16 draws as a circle centred in the 34-unit
                // first cell.
                var badge = new BoxView
                {
                    BackgroundColor = (Color)FindResource("Primary"),
                    HeightRequest = 32,
                    WidthRequest = 32,
                    CornerRadius = 16,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                grid.Children.Add(badge);

                // The image shares the badge's cell and is added after it, so it draws on top.
                var image = new CachedImage
                {
                    LoadingPlaceholder = "ic_userDefault.png",
                    Aspect = Aspect.AspectFit
                };
                image.SetBinding(CachedImage.SourceProperty, nameof(EnumeratedItem.ImageURL));
                grid.Children.Add(image);

                // The cast only works if "fontBoxes" holds a double, just as "Primary" must hold a
                // Color.
                var label = new Label
                {
                    FontSize = (double)FindResource("fontBoxes"),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                // Column 1 is the star column, so the label fills the width left after the badge.
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

    }
	
}
