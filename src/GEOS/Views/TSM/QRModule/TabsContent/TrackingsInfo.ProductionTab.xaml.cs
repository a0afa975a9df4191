/*
 * Builds the production tab in code: the shipping country's flag and name sit in a row above a
 * list of the module's trackings. Every binding path resolves against the inherited
 * BindingContext, and one visibility flag shows or hides the whole stack.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.TSM.QRModule;
using GEOS.Models.TSM;
using Xamarin.Essentials;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
	[XamlFilePath("Views\\TSM\\QRModule\\TabsContent\\TrackingsInfo.xaml")]
	public partial class TrackingsInfo : ContentView
	{
		private View CreateTrackingsLayout()
		{
			var countryFlag = new Image();
			countryFlag.SetBinding(Image.SourceProperty, "Module.Shipping.Address.Country.Flag");

			var countryName = new Label();
			countryName.SetBinding(Label.TextProperty, "Module.Shipping.Address.Country.Name", BindingMode.TwoWay);

			var trackingsList = new CollectionView();
			trackingsList.SetBinding(ItemsView.ItemsSourceProperty, "Module.Trackings");
			// Each tracking in Module.Trackings is drawn by this template.
			trackingsList.ItemTemplate = CreateTrackingItemTemplate();

			var layout = new StackLayout
			{
				Children =
				{
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children = { countryFlag, countryName }
					},
					trackingsList
				}
			};
			// Bound on the outer stack, so the country row and the list hide together.
			layout.SetBinding(VisualElement.IsVisibleProperty, "ProductionTabIsVisible");

			return layout;
		}
    }
}
