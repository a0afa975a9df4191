/*
 * Code-behind for a contacts page. When the page appears, it loads customers through the view
 * model, but only while the customer list or the filter list is empty or null. The search button,
 * text changes and loss of focus all call the same view-model ApplyFilter command. A static
 * factory builds the item template that the filter drop-downs use.
 */
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Core;
using DevExpress.XamarinForms.Editors;
using NORBEMEX.Helpers;
using NORBEMEX.Models;
using NORBEMEX.ViewModels.CRM.Contacts;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.CRM.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactsManager : ContentPage
    {
        public ContactsManager()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // If the binding context is not this view model type, appearing does nothing.
            if (BindingContext is ContactsManagerViewModel vm)
            {
                // Load initial data only when first opening for the page

                if (vm.CustomersToDisplay == null || vm.CustomersToDisplay.Count == 0
                    || vm.FiltersList == null || vm.FiltersList.Count == 0)
                {
                    // The title is copied only on this first-load path, not on later visits.
                    this.Title = vm.Title;

                    vm.GetFilteredCostumers();
                }
            }

        }

        /// <summary>
        /// This overload takes event arguments, so it does not override the base method and runs
        /// only when attached to an event.
        /// </summary>
        protected void OnAppearing(object sender, EventArgs e)
        {
            //  Focus on Search
            searchBar.Focus();
        }



        #region ========== SearchBar ========== 

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            ApplyFilterFromViewModel();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This filters again on every keystroke, not only on submit.
            ApplyFilterFromViewModel();
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            ApplyFilterFromViewModel();
        }

        /// <summary>
        /// "Main" filter method, calls the <see cref="ContactsManagerViewModel.ApplyFilter"/> command to make the changes.
        /// </summary>
        public void ApplyFilterFromViewModel()
        {
            // This does nothing if the binding context is another type or the command is null.
            if (BindingContext is ContactsManagerViewModel vm)
                vm.ApplyFilter?.Execute(null);
        }

        #endregion



        #region ========== Templates ==========

        /// <summary>
        /// Item template for the drop-down lists of the filter section.
        /// </summary>
        public static DataTemplate CreateDropDownItemTemplate()
        {
            // The factory lambda runs once for each item the list creates, so every item gets its
            // own grid and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto } }
                };

                var label = new Label { Padding = new Thickness(10) };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                // Dynamic resources make the text colour and font size follow resource dictionary
                // changes at runtime.
                label.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
                label.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");

                grid.Children.Add(label);

                return grid;
            });
        }

        #endregion


    }
}
