/*
 * Builds the data template for one subcategory entry in the articles catalogue, as a header row
 * with children shown under it or as a plain end-point label. Each part binds to the item's
 * properties for its name, arrow image, expansion state and child list. Taps on the header or the
 * end-point label both run the CategoryClicked command of the enclosing
 * WMS_ArticlesCatalogueViewModel, passing the tapped item.
 */
using GEOS.ViewModels;
using GEOS.ViewModels.WMS.Articles;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles
{
	public partial class WMS_ArticlesCatalogue : ContentPage
	{
		/// <summary>
		/// The caller supplies nestedCategoryTemplate, which renders each child, so the depth and
		/// look of deeper levels are set outside this method.
		/// </summary>
		private DataTemplate CreateSubCategoryTemplate (DataTemplate nestedCategoryTemplate)
		{
			return new DataTemplate (() =>
			{
				var itemLayout = new StackLayout
				{
					Padding = new Thickness (2.5),
					Margin = new Thickness (27.5, 3.5, 0, 3.5)
				};

				// Row 0 holds the header and row 1 the children; the whole block shows only while
				// Have3SubCategory is true.
				var categoryGrid = new Grid ();
				categoryGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				categoryGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				categoryGrid.SetBinding (VisualElement.IsVisibleProperty, "Have3SubCategory");

				var headerGrid = new Grid ();
				headerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				headerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

				var headerTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				// Inside the template the binding context is the category item, so the command is
				// found on the nearest ancestor whose context is the catalogue view model.
				headerTap.SetBinding (TapGestureRecognizer.CommandProperty,
					new Binding ("CategoryClicked", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (WMS_ArticlesCatalogueViewModel))));
				// "." passes the bound category item itself as the command parameter.
				headerTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, ".");
				headerTap.SetValue (TouchEffect.PressedOpacityProperty, 0.2);
				headerGrid.GestureRecognizers.Add (headerTap);

				var arrowImage = new Image
				{
					WidthRequest = 25,
					HeightRequest = 25
				};
				arrowImage.SetBinding (Image.SourceProperty, "ArrowSource");
				Grid.SetColumn (arrowImage, 0);
				headerGrid.Children.Add (arrowImage);

				object secondaryColor;
				// Looks in page resources first, then application resources; the value must be a
				// Color for the cast below.
				if (!Resources.TryGetValue ("Secondary", out secondaryColor))
					secondaryColor = Application.Current.Resources["Secondary"];

				var nameLabel = new Label
				{
					LineBreakMode = LineBreakMode.WordWrap,
					VerticalTextAlignment = TextAlignment.Center,
					FontAttributes = FontAttributes.Bold,
					TextColor = (Color)secondaryColor
				};
				nameLabel.SetBinding (Label.TextProperty, "NameToDisplay");
				Grid.SetColumn (nameLabel, 1);
				headerGrid.Children.Add (nameLabel);

				categoryGrid.Children.Add (headerGrid);

				var subCategoriesLayout = new StackLayout ();
				Grid.SetRow (subCategoriesLayout, 1);
				// Children are built from SubCategories with the nested template and are shown
				// only while IsExpanded is true.
				subCategoriesLayout.SetBinding (VisualElement.IsVisibleProperty, "IsExpanded");
				subCategoriesLayout.SetBinding (BindableLayout.ItemsSourceProperty, "SubCategories");
				BindableLayout.SetItemTemplate (subCategoriesLayout, nestedCategoryTemplate);
				categoryGrid.Children.Add (subCategoriesLayout);

				itemLayout.Children.Add (categoryGrid);

				var endPointLabel = new Label
				{
					LineBreakMode = LineBreakMode.WordWrap,
					Margin = new Thickness (4, 0, 0, 0),
					VerticalTextAlignment = TextAlignment.Center
				};
				endPointLabel.SetBinding (Label.TextProperty, "NameToDisplay");
				// Shown for end-point items and bound separately from the expandable block's
				// Have3SubCategory.
				endPointLabel.SetBinding (VisualElement.IsVisibleProperty, "IsEndPoint");
				endPointLabel.SetValue (TouchEffect.PressedOpacityProperty, 0.2);

				var endPointTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				endPointTap.SetBinding (TapGestureRecognizer.CommandProperty,
					new Binding ("CategoryClicked", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (WMS_ArticlesCatalogueViewModel))));
				endPointTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, ".");
				endPointLabel.GestureRecognizers.Add (endPointTap);

				itemLayout.Children.Add (endPointLabel);

				return itemLayout;
			});
		}
	}
}
