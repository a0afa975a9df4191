/*
 * Creates the AddLeave content page, whose XAML is compiled at build time, through a constructor
 * that takes no arguments.
 */
using DevExpress.XamarinForms.Core.Export;
using DevExpress.XamarinForms.Core.Native;
using DevExpress.XamarinForms.CollectionView;
using GEOS.ViewModels.HRM.Leaves;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using X = Xamarin.CommunityToolkit;

namespace GEOS.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLeave : ContentPage
    {
        public AddLeave()
        {
            // This must run before any named XAML element is used, because this call creates those
            // elements.
            InitializeComponent();
        }
    }
}
