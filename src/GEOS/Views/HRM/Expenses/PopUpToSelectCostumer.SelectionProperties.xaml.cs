/*
 * Backs a customer-picking popup by holding the item list and the selected item. Each property
 * setter raises this page's own PropertyChanged event so that bound views can refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Core;
using DevExpress.XamarinForms.CollectionView.Internal;
using GEOS.Models;
using DevExpress.XamarinForms.DataSorting.Internal;

namespace GEOS.Views.HRM.Expenses
{
    public partial class PopUpToSelectCostumer : Rg.Plugins.Popup.Pages.PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Hides the inherited event, so OnPropertyChanged below raises only this event and not the
        /// base page's.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public PopUpToSelectCostumer()
        {
            InitializeComponent();
            // Assigns the field directly, so no ListItems notification is raised here.
            listItems = new List<CostumerITEM>();
            OnPropertyChanged("IsBusyPopUpSelectCompany");

            for (int i = 0; i < listItems.Count; i++)
            {
                // Builds the display text from name and group; for example, Name "A1" and Group
                // "G2" give "A1 - G2".
                listItems[i].NameAbbreviation = listItems[i].Name + " - " + listItems[i].Group;
            }
        }

        public new void OnPropertyChanged(string detail)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(detail));
        }

        private CostumerITEM _selectedItem;
        public CostumerITEM SelectedItem
        {
            get { return _selectedItem; }
            // Notifies even when the same item is set again, since no equality check comes before
            // the event.
            set { _selectedItem = value; OnPropertyChanged("SelectedItem"); }
        }

        private List<CostumerITEM> listItems;
        public List<CostumerITEM> ListItems
        {
            get { return listItems; }
            set
            {
                listItems = value;
                OnPropertyChanged("ListItems");
            }
        }
    }
}
