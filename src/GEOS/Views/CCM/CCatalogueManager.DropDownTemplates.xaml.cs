/*
 * Builds the Xamarin.Forms views for drop-down rows on this page: two DataTemplates that show an
 * EnumeratedItem's localized name, one with an icon and one centred, and a colour row view for
 * ColorClass values. Each template factory runs once for every row it creates, so each row gets
 * its own grid, image and label. Every label takes its size from GetDropDownItemFontSize.
 */
using Xamarin.Forms;
using GEOS.Models;
using GEOS.Models.CCM;

namespace GEOS.Views.CCM
{
	public partial class CCatalogueManager : ContentPage
	{
		/// <summary>
		/// Looked up first in the page's own resources, then in the application's.
		/// </summary>
		private const string DropDownItemFontSizeKey = "dropDownItemFontSize";

		/// <summary>
		/// Row layout: a 30-unit icon column, then the name filling the rest of the width in a
		/// single 30-high row.
		/// </summary>
		private DataTemplate CreateIconDropDownItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Padding = new Thickness(5, 2, 2, 2)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = 30 });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var image = new Image
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					HeightRequest = 27.5,
					WidthRequest = 27.5
				};
				Grid.SetColumn(image, 0);
				// The binding path is resolved against the row's BindingContext, which is the
				// drop-down item.
				image.SetBinding(Image.SourceProperty, nameof(EnumeratedItem.ImagePath));
				grid.Children.Add(image);

				var label = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Start
				};
				label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
				Grid.SetColumn(label, 1);
				// The size is read once as a plain value when the row is built, so changing the
				// resource later does not resize rows that already exist.
				label.FontSize = GetDropDownItemFontSize();
				grid.Children.Add(label);

				return grid;
			});
		}

		/// <summary>
		/// A single 35-high row with no columns, so the name is centred across the full width.
		/// </summary>
		private DataTemplate CreateCenteredDropDownItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition { Height = 35 });

				var label = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
				label.FontSize = GetDropDownItemFontSize();
				grid.Children.Add(label);

				return grid;
			});
		}

		/// <summary>
		/// Colour row: a round swatch of HtmlColor, or the HtmlColor picture for a transparent or
		/// multicolour value, beside the colour name.
		/// </summary>
		private View LoadColorItemTemplate()
		{
			var grid = new Grid
			{
				Padding = new Thickness(5, 2, 2, 2)
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = 30 });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var swatchGrid = new Grid
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			swatchGrid.RowDefinitions.Add(new RowDefinition { Height = 26 });
			swatchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 26 });
			swatchGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(ColorClass.HaveColor));
			// A corner radius of 13 is half the 26-unit cell, which turns the frame into a circle.
			var swatch = new Frame
			{
				CornerRadius = 13,
				HasShadow = true
			};
			swatch.SetBinding(VisualElement.BackgroundColorProperty, nameof(ColorClass.HtmlColor));
			swatchGrid.Children.Add(swatch);
			grid.Children.Add(swatchGrid);

			// Neither the swatch nor this image is given a column, so both sit in column 0 on top
			// of each other; their visibility bindings decide which one shows.
			var image = new Image
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				HeightRequest = 30,
				WidthRequest = 30
			};
			image.SetBinding(VisualElement.IsVisibleProperty, nameof(ColorClass.IsTransparentOrMulticolor));
			image.SetBinding(Image.SourceProperty, nameof(ColorClass.HtmlColor));
			grid.Children.Add(image);

			var label = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = GetDropDownItemFontSize()
			};
			label.SetBinding(Label.TextProperty, nameof(ColorClass.Name));
			Grid.SetColumn(label, 1);
			grid.Children.Add(label);

			return grid;
		}

		private double GetDropDownItemFontSize()
		{
			object value;
			if (!Resources.TryGetValue(DropDownItemFontSizeKey, out value))
			{
				value = Application.Current.Resources[DropDownItemFontSizeKey];
			}
			// An unboxing cast, so the stored value must be a double: a resource stored as the int
			// 14 would throw here instead of converting.
			return (double)value;
		}
	}
}
