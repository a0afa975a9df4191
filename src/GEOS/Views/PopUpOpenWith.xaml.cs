/*
 * Shows a popup whose bindings come from a view model built from the given dictionary, item list
 * and two-letter ISO code; the cancel button closes it.
 */
using GEOS.ViewModels.Common;
using GEOS.Models;
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpOpenWith : PopupPage
    {
        private PopUpOpenWithViewModel _vm;

        public PopUpOpenWith(Dictionary<string, string> data, List<OpenWithClass> itemsList, string twoLetterISO)
        {
            InitializeComponent();
            // The view model is created after InitializeComponent, so the XAML elements exist when
            // the binding context is assigned.
            BindingContext = _vm = new PopUpOpenWithViewModel(data, itemsList, twoLetterISO);
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited; passing true animates the dismissal.
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
