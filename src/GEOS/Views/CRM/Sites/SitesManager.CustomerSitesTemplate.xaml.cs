/*
 * Builds, in code, the item template for a list of customers, each of which expands to show its
 * sites. A tappable header shows an arrow image, the customer name and the site count. Tapping it
 * sends the customer item to a command on the page's SitesManagerViewModel. Below the header sits
 * the customer's site list, which is visible only while IsExpanded is true, followed by a thin
 * separator.
 */
using GEOS.ViewModels.CRM.Sites;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Sites
{
	public partial class SitesManager : ContentPage
	{
		private DataTemplate CreateCustomerSitesTemplate()
		{
			// The factory runs once per customer item, so each row gets its own controls and tap
			// recognizer.
			return new DataTemplate(() =>
			{
				var container = new Grid();
				container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
				container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// Row 0 is a fixed 35-unit header, row 1 sizes to the site list and row 2 is a
				// half-unit separator line.
				container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5) });

				var header = new Grid
				{
					Margin = new Thickness(0, 5, 0, -5)
				};
				header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
				header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				TouchEffect.SetPressedOpacity(header, 0.2);

				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				// The item's own context is the customer entry, so the command is looked up on the
				// nearest ancestor context of type SitesManagerViewModel, and "." passes the
				// customer entry as the parameter.
				tap.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("ShowHideSitesOfCustomer",
						source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SitesManagerViewModel))));
				tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				header.GestureRecognizers.Add(tap);

				var arrow = new Image
				{
					VerticalOptions = LayoutOptions.Center
				};
				arrow.SetBinding(Image.SourceProperty, "ArrowImage");
				// With no column set, the arrow takes column 0, which is 30 units wide.
				header.Children.Add(arrow);

				var customerName = new Label();
				Grid.SetColumn(customerName, 1);
				customerName.SetBinding(Label.TextProperty, "CustomerName");
				customerName.FontSize = GetFontBoxesSize();
				customerName.VerticalTextAlignment = TextAlignment.Center;
				customerName.HorizontalTextAlignment = TextAlignment.Start;
				customerName.FontAttributes = FontAttributes.Bold;
				header.Children.Add(customerName);

				var sitesCount = new Label();
				Grid.SetColumn(sitesCount, 2);
				sitesCount.SetBinding(Label.TextProperty, "SitesCount");
				sitesCount.FontSize = GetFontBoxesSize();
				sitesCount.HorizontalOptions = LayoutOptions.End;
				sitesCount.VerticalTextAlignment = TextAlignment.Center;
				header.Children.Add(sitesCount);

				container.Children.Add(header);

				var sites = new StackLayout();
				sites.SetBinding(BindableLayout.ItemsSourceProperty, "Sites");
				// While IsExpanded is false the list is hidden, so the Auto-height row 1 shrinks
				// to nothing.
				sites.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
				Grid.SetRow(sites, 1);
				BindableLayout.SetItemTemplate(sites, CreateSiteItemTemplate());
				container.Children.Add(sites);

				var separator = new BoxView
				{
					CornerRadius = new CornerRadius(10),
					BackgroundColor = Color.LightGray
				};
				Grid.SetRow(separator, 2);
				container.Children.Add(separator);

				return container;
			});
		}

		private double GetFontBoxesSize()
		{
			// A value in the page's resources takes precedence. Otherwise the key must exist in
			// the application's resources, which have no fallback.
			if (Resources != null && Resources.TryGetValue("fontBoxes", out var value))
				return (double)value;
			return (double)Application.Current.Resources["fontBoxes"];
		}
	}
}
