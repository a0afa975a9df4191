/*
 * Builds the drop-down item templates: each one yields a grid with one 35-unit row holding a
 * centered label bound to the item's Namel18N. The label's font size is looked up from the page's
 * resources, falling back to the application's.
 */
using System.Runtime.CompilerServices;
using NORBEMEX.Models;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.CCM
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CCatalogueManager : ContentPage
	{
		private const string DropDownItemFontSizeKey = "dropDownItemFontSize";

		/// <summary>
		/// Each get builds a new template, and this property produces the same layout as
		/// SecondDropDownItemTemplate.
		/// </summary>
		internal DataTemplate FirstDropDownItemTemplate => CreateDropDownItemTemplate();

		internal DataTemplate SecondDropDownItemTemplate => CreateDropDownItemTemplate();

		private DataTemplate CreateDropDownItemTemplate()
		{
			// The factory runs once per realized item, so the font size is re-read for every item.
			return new DataTemplate(() =>
			{
				var grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });

				var label = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = GetDropDownItemFontSize()
				};
				label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));

				grid.Children.Add(label);
				return grid;
			});
		}

		private double GetDropDownItemFontSize()
		{
			object value;
			if (Resources == null || !Resources.TryGetValue(DropDownItemFontSizeKey, out value))
			{
				Application.Current.Resources.TryGetValue(DropDownItemFontSizeKey, out value);
			}
			// The unboxing cast throws if neither dictionary holds the key or the stored value is
			// not a double.
			return (double)value;
		}
	}
}
