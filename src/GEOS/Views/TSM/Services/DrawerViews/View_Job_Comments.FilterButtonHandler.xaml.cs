/*
 * Answers a filter-button press on the job comments view by calling Open_FiltersDrawer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GEOS.ViewModels.TSM.Services;
using GEOS.Resources;
using GEOS.Services;
using DevExpress.XamarinForms.Editors;

namespace GEOS.Views.TSM.Services.DrawerViews
{
    public partial class View_Job_Comments : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Every call does the same thing, whatever view model is passed in.
        /// </summary>
        private void Btn_FiltersClicked(ServicesDrawerViewModel s)
        {
            Open_FiltersDrawer();
        }
    }
}
