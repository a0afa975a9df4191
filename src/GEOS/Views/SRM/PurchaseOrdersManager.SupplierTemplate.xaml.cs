/*
 * Builds the supplier list item template: a one-row grid holding a padded label bound to the
 * supplier's registered name, sized from a shared font-size resource when one exists.
 */
using GEOS.Models.SRM;
using Xamarin.Forms;

namespace GEOS.Views.SRM
{
	public partial class PurchaseOrdersManager
	{
		private DataTemplate CreateSupplierItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var label = new Label
				{
					Padding = new Thickness(10d)
				};
				label.SetBinding(Label.TextProperty, new Binding(nameof(Supplier.RegisteredName)));

				// The page's own resources win over the application's, and if neither defines the
				// key the label keeps its default font size.
				if (Resources.TryGetValue("dropDownItemFontSize", out var fontSize)
					|| (Application.Current != null && Application.Current.Resources.TryGetValue("dropDownItemFontSize", out fontSize)))
				{
					label.FontSize = (double)fontSize;
				}

				grid.Children.Add(label);
				return grid;
			});
		}
	}
}
