// Stands in for Rg.Plugins.Popup (not served here): maps the XAML namespace http://rotorgames.com
// that the app's XAML uses for its popup pages and their animations.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]
