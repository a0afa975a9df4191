/*
 * Builds the page's XAML-defined controls, ties the shell title color to a theme resource, and
 * closes the drawer on request.
 */
using System;
using DevExpress.XamarinForms.Navigation;
using GEOS.Helpers;
using Xamarin.CommunityToolkit.Extensions;
using GEOS.Resources.Localization;
using GEOS.Resources.Theme;
using GEOS.ViewModels.SRM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using GEOS.Models.SRM;

namespace GEOS.Views.SRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseOrdersManager : ContentPage
    {       
        public PurchaseOrdersManager()
        {
            InitializeComponent();
            // A dynamic resource follows the key, so replacing that resource later recolors the
            // title without rebuilding the page.
            this.SetDynamicResource(Shell.TitleColorProperty, ResourceKeys.NAVIGATION_BAR_TEXT_COLOR);
        }
        private void CloseFilterDrawer(object sender, EventArgs e)
        {
            // Ignores sender and e, so any event source can close the drawer.
            this.drawer.IsDrawerOpened = false;
        }
    }
}
