/*
 * Builds the visual tree for one currency row in code: an icon, the code stacked above the name,
 * and a right-aligned symbol, each bound by property path to the row's binding context.
 * LoadDataTemplate returns the row's root grid as object. FindStaticResource supplies the shared
 * font size, preferring the page's own resources over the application's.
 */
using GEOS.Models;
using Xamarin.Forms;

namespace GEOS.Views
{
	public partial class SettingsPage : ContentPage
	{
		private object LoadDataTemplate()
		{
			Grid grid = new Grid();
			// One 40-unit row; the columns are a fixed 50 for the icon, the remaining width for
			// the text stack, and an auto column sized to the symbol.
			grid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("40");
			grid.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50,*,auto");

			Image image = new Image();
			image.SetValue(Grid.ColumnProperty, 0);
			image.SetBinding(Image.SourceProperty, nameof(CurrencyItem.Image));
			image.WidthRequest = 35.0;
			image.HeightRequest = 35.0;
			image.VerticalOptions = LayoutOptions.Center;
			image.HorizontalOptions = LayoutOptions.Center;
			grid.Children.Add(image);

			Grid grid2 = new Grid();
			grid2.SetValue(Grid.ColumnProperty, 1);
			grid2.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,*");
			// Negative spacing pulls the two stacked labels 2 units closer together.
			grid2.RowSpacing = -2.0;

			Label label = new Label();
			label.SetBinding(Label.TextProperty, nameof(CurrencyItem.Code));
			// Unboxing to double throws InvalidCastException if the resource holds any other type.
			label.FontSize = (double)FindStaticResource("dropDownItemFontSize");
			label.VerticalTextAlignment = TextAlignment.Center;
			// With no Grid.Row set, this label sits in row 0, above the name.
			grid2.Children.Add(label);

			Label label2 = new Label();
			label2.SetBinding(Label.TextProperty, nameof(CurrencyItem.Name));
			label2.FontSize = 11.0;
			label2.SetValue(Grid.RowProperty, 1);
			label2.TextColor = Color.Gray;
			label2.VerticalTextAlignment = TextAlignment.Center;
			label2.LineBreakMode = LineBreakMode.TailTruncation;
			grid2.Children.Add(label2);
			grid.Children.Add(grid2);

			Label label4 = new Label();
			label4.SetBinding(Label.TextProperty, nameof(CurrencyItem.Symbol));
			label4.FontSize = (double)FindStaticResource("dropDownItemFontSize");
			label4.VerticalTextAlignment = TextAlignment.Center;
			label4.SetValue(Grid.ColumnProperty, 2);
			label4.HorizontalOptions = LayoutOptions.End;
			label4.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
			grid.Children.Add(label4);
			return grid;
		}

		private object FindStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object value))
			{
				return value;
			}
			// Reached when the page has no resources or lacks the key, so page-level values
			// override application-wide ones.
			return Application.Current.Resources[key];
		}
	}
}
