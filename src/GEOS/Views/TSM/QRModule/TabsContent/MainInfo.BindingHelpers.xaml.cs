/*
 * Builds Xamarin.Forms bindings and a label template for MainInfo: two bindings read the connector
 * gender's image and translated name through the Module property path, and the template shows a
 * bold label for each item's Value.
 */
using Xamarin.Forms;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
	public partial class MainInfo : ContentView
	{
	    private static Binding CreateGenderImagePathBinding()
	    {
	        return new Binding("Module.Connector.Gender.ImagePath");
	    }

	    private static Binding CreateGenderNameTranslatedBinding()
	    {
	        return new Binding("Module.Connector.Gender.NameTranslated");
	    }

	    private static DataTemplate CreateValueTemplate()
	    {
	        return new DataTemplate(() =>
	        {
	            var label = new Label
	            {
	                FontSize = 15,
	                FontAttributes = FontAttributes.Bold
	            };
	            // The path resolves against each templated item's binding context, not against
	            // MainInfo's.
	            label.SetBinding(Label.TextProperty, "Value");
	            return label;
	        });
	    }
	}
}
