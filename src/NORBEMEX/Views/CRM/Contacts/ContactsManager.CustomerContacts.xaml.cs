/*
 * Shows the contacts of one customer in a grid fed by a ContactsVM. The constructor runs InitData
 * first, which binds the page to a new view model, points the grid at its contact list, fills the
 * header from the first contact and starts the asynchronous load. FillOfflineData then puts a
 * one-row list built from the passed customer into the grid or, with no customer, takes the first
 * customer saved in preferences. When the load succeeds, the grid switches back to the view
 * model's list and the empty-data panel follows its count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;
using System.Net.Http;
using Acr.UserDialogs;
using NORBEMEX.UserControls.Grids;
using NORBEMEX.Resources.Classes.Plaguicides;
using NORBEMEX.UserControls.Popups;
using System.Collections.ObjectModel;
using NORBEMEX.Resources.Interfaces;
using FFImageLoading.Forms.Args;

using NORBEMEX.UserControls.Cells.Generals;
using NORBEMEX.ViewModels.General.Costumer;
using NORBEMEX.Utils;
using DevExpress.XamarinForms.Grid;
using Newtonsoft.Json;
using NORBEMEX.Views.Generals.BulkCarrier;
using NORBEMEX.Views.Generals.VesselsRotationAgent;
using System.Collections;
using NORBEMEX.ViewModels.CRM;
using NORBEMEX.Models;
using DevExpress.XamarinForms.CollectionView;
using NORBEMEX.ViewModels.General.Quality;
using Plugin.FirebasePushNotification;
using DevExpress.XamarinForms.Navigation;
using NORBEMEX.Views.Popups.Actions;
using NORBEMEX.Views.Popups.Generals;
using Keys = NORBEMEX.Resources.Classes.Keyss;
using Rg.Plugins.Popup.Pages;
using Color = Xamarin.Forms.Color;
using NORBEMEX.Resources.Classes.Generals;

namespace NORBEMEX.Views.CRM.Contacts
{
    public partial class ContactsManager : ContentPage
    {
        #region Variables

        public static IList<CostumerITEM> Items { get; private set; }
        /// <summary>
        /// Customer passed to the constructor, possibly null; FillOfflineData may replace it with
        /// one built from preferences.
        /// </summary>
        ClienteItem clienteSeleccionado;
        #endregion

        #region CONSTRUCTOR

        public ContactsManager(ClienteItem cliente)
        {
            InitializeComponent();
            clienteSeleccionado = cliente;
            // InitData must run first because it creates the ContactsVM that FillOfflineData casts
            // BindingContext to.
            InitData();
            FillOfflineData();
        }

        #endregion

        #region Functions

        void FillOfflineData()
        {
            try
            {
                Data.BindingContext = this;
                if (clienteSeleccionado != null)
                Data.ItemSource = new List<CostumerITEM> { new CostumerITEM()
                {
                    ContactsCustomerKey = clienteSeleccionado.ContactsCustomerKey,
                    Active = true,
                    CountryFlag = clienteSeleccionado.CountryFlag,
                    Name = clienteSeleccionado.Name,
                    NameAbbreviation = clienteSeleccionado.NameAbbreviation,
                    JobTitle = clienteSeleccionado.JobTitle
                } };

                if (clienteSeleccionado != null)
                    customerLabel.Text = clienteSeleccionado.Name;
                else if (Application.Current.Properties.ContainsKey(Keys.CustomerPlant) && !String.IsNullOrEmpty(Preferences.Get(Keys.CustomerSite, "").ToString()))
                {
                    string CustomerPlant = Preferences.Get(Keys.CustomerSite, "").ToString();
                    // If any step from here throws, such as a non-numeric Value in long.Parse,
                    // control goes to the catch below and the page keeps its earlier state.
                    List<ComboboxItem> listaelementos = ((List<ComboboxItem>)JsonConvert.DeserializeObject(CustomerPlant, typeof(List<ComboboxItem>)));
                    if (listaelementos.Count > 0)
                    {
                        ComboboxItem itemselec = listaelementos[0];
                        customerLabel.IsVisible = false;
                        customersearch.IsVisible = true;
                        // Example: a saved first item with Value "42" and Text "X" gives key 42
                        // and name X, which also become the search keyword.
                        clienteSeleccionado = new ClienteItem()
                        {
                            ContactsCustomerKey = long.Parse(itemselec.Value),
                            Name = itemselec.Text
                        };
                        // SetFirst and the keyword preselect that customer; the following lines
                        // copy its key and name onto the first entry of the view model's contact
                        // list.
                        customersearch.WithKeyWord = itemselec.Text;
                        customersearch.SetFirst = true;

                        ((ContactsVM)BindingContext).ContactList.FirstOrDefault().ContactsCustomerKey = clienteSeleccionado.ContactsCustomerKey;
                        ((ContactsVM)BindingContext).ContactList.FirstOrDefault().Name = clienteSeleccionado.Name;
                        customerLabel.Text = clienteSeleccionado.Name;
                        customersearch.IsEnabled = false;
                    }
                }
                else
                {
                    customersearch.IsEnabled = false;
                    // This falls back to the first row's name only when ItemSource is a
                    // List<CostumerITEM>; for any other collection the cast yields null and the
                    // label text becomes null.
                    customerLabel.Text = (Data.ItemSource as List<CostumerITEM>)?.FirstOrDefault()?.Name;
                }
            }
            catch (Exception ex)
            {
                // Builds a multi-line report with the concept, device model, maker, OS version and
                // the full exception text for the error log.
                string input = "Concepto: CONTACTOS EN EL CLIENTE\n";
                input += "Platform_Model: " + DeviceInfo.Model + "\n";
                input += "Platform_Manufacturer: " + DeviceInfo.Manufacturer + "\n";
                input += "Platform_Version: " + DeviceInfo.Version + "\n";
                input += "Tipo Error: " + ex.ToString();
                ControllerClass.ErrorLog(input, false,"ContactsManager.xaml");
            }
        }

        void InitData()
        {
            BindingContext = new ContactsVM();
            Data.ItemSource = new List<CostumerITEM>();
            Data.ItemSource = ((ContactsVM)BindingContext).ContactList;

#pragma warning disable CS0612 // El tipo o el miembro están obsoletos
            Data.ItemTapCommand = ((ContactsVM)BindingContext).TapCommand;
#pragma warning restore CS0612 // El tipo o el miembro están obsoletos

            // The header is filled only if the view model's list already holds an item when it is
            // built; otherwise it stays unchanged.
            CostumerITEM primero = (Data.ItemSource as IEnumerable<CostumerITEM>)?.FirstOrDefault();
            if (primero != null)
            {
                pheaderdidappear.ContactsCustomerKey = primero.ContactsCustomerKey;
                pheaderdidappear.NameAbbreviation = primero.NameAbbreviation;
                pheaderdidappear.Name = primero.Name;
                pheaderdidappear.JobTitle = primero.JobTitle;
                pheaderdidappear.CountryFlag = primero.CountryFlag;
            }

            ((ContactsVM)BindingContext).IsBusy = true;
            // As an async void call it runs up to its first await before returning, so the contact
            // list is already a new empty collection when FillOfflineData runs, and its exceptions
            // never reach that method's catch.
            this.ExecuteGetClientTask();
        }

        async void ExecuteGetClientTask()
        {
            ((ContactsVM)BindingContext).ContactList = new ObservableCollection<CostumerITEM>();
            // The key is read now, before FillOfflineData may set the customer from preferences;
            // with no customer the request uses 0.
            bool resultado = await ((ContactsVM)BindingContext).GetBookingList(clienteSeleccionado?.ContactsCustomerKey ?? 0);
            if (resultado)
            {
                // The empty-data panel is shown exactly when the loaded list has no contacts.
                if (((ContactsVM)BindingContext).ContactList.Count > 0)
                {
                    noDataPage.IsVisible = false;
                }
                else
                {
                    noDataPage.IsVisible = true;
                }
                ((ContactsVM)BindingContext).IsBusy = false;
                // Rebinds the grid to the loaded list, replacing the one-row list FillOfflineData
                // may have set.
                Data.ItemSource = ((ContactsVM)BindingContext).ContactList;
                ((ContactsVM)BindingContext).IsBusy = false;
            }
            else
            {
                ((ContactsVM)BindingContext).IsBusy = false;
            }

        }

        #endregion
    }
}
