/*
 * Builds drop-down item views in code: vendor suggestions get a padded label bound to Name, and
 * enumerated entries get a centered label bound to Namel18N. Both templates read their text color
 * and font size through FindStaticResource, so parentValues must be set before LoadDataTemplate
 * runs.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
	public partial class AddExpense : ContentPage
	{
		private sealed partial class VendorSuggestionTemplate
		{
			internal object[] parentValues;

			internal object LoadDataTemplate()
			{
				Grid grid = new Grid();
				Label label = new Label();
				label.SetBinding(Label.TextProperty, new Binding(nameof(SuggestionVendor.Name)));
				// These casts need the found resources to be a Color and a double; a resource of
				// any other type throws InvalidCastException.
				label.TextColor = (Color)FindStaticResource(parentValues, "TextBoxsColor");
				label.FontSize = (double)FindStaticResource(parentValues, "dropDownItemFontSize");
				label.Padding = new Thickness(10.0);
				grid.Children.Add(label);
				return grid;
			}
		}

		private sealed class EnumeratedNameTemplate
		{
			internal object[] parentValues;

			internal AddExpense root;

			internal object LoadDataTemplate()
			{
				Grid grid = new Grid();
				// A fixed 35-unit row gives every enumerated entry the same height.
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
				Label label = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center
				};
				label.SetBinding(Label.TextProperty, new Binding(nameof(EnumeratedItem.Namel18N)));
				label.TextColor = (Color)FindStaticResource(parentValues, "TextBoxsColor");
				label.FontSize = (double)FindStaticResource(parentValues, "dropDownItemFontSize");
				grid.Children.Add(label);
				return grid;
			}
		}

		private sealed partial class TemplateScope
		{
			internal object[] parentValues;

			internal AddExpense root;
		}

		/// <summary>
		/// Returns the first match among parentValues in array order, skipping non-VisualElement
		/// entries and a null array, then falls back to application resources.
		/// </summary>
		private static object FindStaticResource(object[] parentValues, string key)
		{
			if (parentValues != null)
			{
				foreach (object parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
					{
						return value;
					}
				}
			}
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
			{
				return appValue;
			}
			// Reached also when Application.Current is null.
			throw new KeyNotFoundException("StaticResource not found for key " + key);
		}
	}
}
