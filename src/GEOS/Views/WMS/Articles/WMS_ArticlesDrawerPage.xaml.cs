/*
 * Page whose view model is created once as its binding context, told when the page appears, and
 * whose drawer is toggled or closed by UI event handlers.
 */
using System;
using GEOS.ViewModels.WMS.Articles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.WMS.Articles
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class WMS_ArticlesDrawerPage : ContentPage
  {
    WMS_ArticlesDrawerViewModel _vm;
    public WMS_ArticlesDrawerPage()
    {
      InitializeComponent();
      BindingContext = _vm = new WMS_ArticlesDrawerViewModel();
    }
    
    protected override void OnAppearing()
    {
      base.OnAppearing();
      _vm.OnAppearing();
    }
    
    private void Open_Drawer(object sender, EventArgs e)
    {
      // Toggles, so this handler also closes an open drawer.
      drawer.IsDrawerOpened = !drawer.IsDrawerOpened;
    }

    private void Close_Drawer(object sender, EventArgs e)
    {
      drawer.IsDrawerOpened = false;
    }
  }
}
