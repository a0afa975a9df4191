/*
 * Filters the parts of the view model's module drawing by a search term and by chosen categories,
 * and writes the result into the view model's display collection and count label. Each search bar
 * text change rebuilds DrawingParts_toDisplay from Module.Drawing.Parts. The clear button empties
 * the text, which sends control back through that same handler. The category popup opens and
 * closes through the view model's Pop_Category flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GEOS.ViewModels.TSM.QRModule;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Resources;
using Plugin.XamarinFormsSaveOpenPDFPackage;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrawingInfo : ContentView
    {
        private ModuleTSM_DrawerViewModel ViewModel;

        public DrawingInfo(ModuleTSM_DrawerViewModel _vm)
        {
            InitializeComponent();

            // The one instance serves both the XAML bindings and the handlers, so both see the
            // same collections.
            BindingContext=ViewModel=_vm;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchTerm = e.NewTextValue;

            if (searchTerm == null)
                return;

            if (string.IsNullOrWhiteSpace(searchTerm))
                searchTerm = string.Empty;

            // Whitespace-only input has already become empty here, so it takes the else branch and
            // lists every part, subject only to the category filter.
            if (searchTerm != string.Empty && ViewModel.Module.Drawing!=null && ViewModel.Module.Drawing.Parts!=null)
            {
                searchTerm = searchTerm.ToLowerInvariant();

                // Matching is a case-insensitive substring test: the term "ab" matches a reference
                // such as "XAB-1".
                var foundList = ViewModel.Module.Drawing.Parts
                    .Where(p => p.Reference.ToLowerInvariant().Contains(searchTerm));
                ViewModel.DrawingParts_toDisplay.Clear();
                
                // An empty FiltersList means no category restriction. Otherwise a part stays only
                // when some filter's ValueToDisplay equals its category's translated name.
                if(ViewModel.FiltersList.Count == 0)
                {
                    foreach (var item in foundList)
                    {
                        ViewModel.DrawingParts_toDisplay.Add(item);
                    }
                }
                else
                {
                    foreach (var part in foundList)
                    {
                        if (ViewModel.FiltersList.Any(c => c.ValueToDisplay.Equals(part.Category.NameTranslated)))
                        {
                            ViewModel.DrawingParts_toDisplay.Add(part);
                        }
                    }
                }
            }
            else
            {
                ViewModel.DrawingParts_toDisplay.Clear();
                if (ViewModel.FiltersList.Count == 0)
                {
                    if (ViewModel.Module.Drawing != null && ViewModel.Module.Drawing.Parts != null)
                    {
                        // This assigns a new collection holding all parts instead of adding them
                        // to the one cleared above.
                        ViewModel.DrawingParts_toDisplay = new ObservableCollection<GEOS.Models.TSM.Drawing_Part>(ViewModel.Module.Drawing.Parts);
                    }
                }
                else if (ViewModel.Module.Drawing != null && ViewModel.Module.Drawing.Parts != null)
                {
                    foreach (var part in ViewModel.Module.Drawing.Parts)
                    {
                        if (ViewModel.FiltersList.Any(c => c.ValueToDisplay.Equals(part.Category.NameTranslated)))
                        {
                            ViewModel.DrawingParts_toDisplay.Add(part);
                        }
                    }
                }
            }
            // The count is recomputed after either branch, so the label matches the parts shown.
            ViewModel.DrawingPartsCount = $"{AppResources.Count}: {ViewModel.DrawingParts_toDisplay.Count()}";
        }
        private void categoriesList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the highlight and lets the same row fire ItemSelected
            // again.
            categoriesList.SelectedItem = null;
        }
        private void OpenPopCategory(object sender, EventArgs e)
        {
            ViewModel.Pop_Category = true;
        }
        private void ClosePopCategory(object sender, EventArgs e)
        {
            ViewModel.Pop_Category = false;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // A text change here raises TextChanged, whose empty-term branch restores the list
            // without a search filter.
            searchBar.Text = string.Empty;
        }
    }
}
