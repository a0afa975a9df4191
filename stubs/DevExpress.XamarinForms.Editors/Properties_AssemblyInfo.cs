// Stand-in for DevExpress.XamarinForms (not served here).
// Assembly attributes: the editors' XAML namespace.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/editors", "DevExpress.XamarinForms.Editors")]
