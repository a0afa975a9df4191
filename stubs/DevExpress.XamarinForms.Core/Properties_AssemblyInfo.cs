// Stand-in for DevExpress.XamarinForms (not served here).
// Assembly attributes: the XAML namespaces of the controls this assembly holds, and the editors
// assembly's access to the shared internal helpers.
using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: InternalsVisibleTo("DevExpress.XamarinForms.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/navigation", "DevExpress.XamarinForms.Navigation")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/datagrid", "DevExpress.XamarinForms.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/collectionview", "DevExpress.XamarinForms.CollectionView")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/scheduler", "DevExpress.XamarinForms.Scheduler")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/popup", "DevExpress.XamarinForms.Popup")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/charts", "DevExpress.XamarinForms.Charts")]
