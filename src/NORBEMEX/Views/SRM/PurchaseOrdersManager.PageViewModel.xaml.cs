/*
 * Drives a purchase-order screen whose view model loads orders from the server in pages, filters
 * them and lets the user select and approve them in bulk. The page creates the view model and
 * passes itself in, so the view model can reach named list controls, the busy indicator and the
 * filter flyout directly instead of through bindings. Paging state lives on NorbemexApp.Current as
 * Skip and Take: every successful fetch in GetOrders advances Skip, and Orders grows across calls.
 * Sync, the filter toggles and batch approval all go through GetOrders, which picks its request
 * from the filter flyout view model's settings.
 */
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Core.Internal;
using NORBEMEX.Models;
using NORBEMEX.Models.SRM;
using NORBEMEX.Services;
using NORBEMEX.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.SRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseOrdersManager : ContentPage
    {
        public PurchaseOrdersManager()
        {
            InitializeComponent();
            // The page hands itself to the view model, which casts it back to
            // PurchaseOrdersManager to reach its named controls, so this view model only works
            // with this page type.
            BindingContext = new PurchaseOrdersManagerPageViewModel(this);
        }
    }

    internal class PurchaseOrdersManagerPageViewModel : BaseViewModel
    {
        private ICommand CardTapCommand { get; }

        private bool cardIsExpanded;
        public bool CardIsExpanded
        {
            get => cardIsExpanded;
            set
            {
                cardIsExpanded = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Plain auto-property with no change notification, so code that replaces the collection
        /// must also assign it to the list control itself, as GetOrders does in refresh mode.
        /// </summary>
        public ObservableCollection<Order> Orders { get; set; }

        
        public Command DoSyncCommand { get; set; }        
        public Command SelectAllCommand { get; set; }
        public Command<bool> FilterTableOnly { get; set; }

        public Command ApprovePurchaseOrderAllCommand { get; set; }
        private PurchaseOrdersManager purchaseOrdersManager;
        /// <summary>
        /// Guards ExecuteDoSyncCommand against running twice at once; it is set before the server
        /// check and cleared in that method's finally block.
        /// </summary>
        private bool IsCheckingForRequiredActualizations;

        public PurchaseOrdersManagerPageViewModel(ContentPage page)
        {
            Orders = new ObservableCollection<Order>();

            DoSyncCommand = new Command(async () => await ExecuteDoSyncCommand());
            CardTapCommand = new Command((card) => ExecuteCardTap(card));
            SelectAllCommand = new Command(ExecuteSelectAllCommand);
            
            FilterTableOnly = new Command<bool>((onlyTemperatures) => ExecuteFilterTableOnly(onlyTemperatures));

            ApprovePurchaseOrderAllCommand = new Command(async () => await ApprovePurchaseOrderAll());
            Title = (string)Application.Current.Resources["title_transfers_supplies"];

            // A null view mode never equals Card, so until it is set, select-all reads
            // SfListViewRow and GetOrders does not expand the first card.
            Orders_CollectionView_ViewMode = null;
            Header_IsVisible = false;
            purchaseOrdersManager = (PurchaseOrdersManager)page;                        
            // The flyout view model gets this instance, so both share one set of filter values
            // that GetOrders reads on every fetch.
            FlyoutOrderFilter = new PurchaseOrdersFilterFlyoutViewModel(this);            
        }                        

        #region FlyoutOrderFilter                

        private PurchaseOrdersFilterFlyoutViewModel flyoutOrderFilter;
        public PurchaseOrdersFilterFlyoutViewModel FlyoutOrderFilter
        {
            get { return flyoutOrderFilter; }
            set { flyoutOrderFilter = value; OnPropertyChanged(); }
        }
        #endregion FlyoutOrderFilter    

        #region Order List        

        private bool header_IsVisible;

        public bool Header_IsVisible
        {
            get { return header_IsVisible; }
            set
            {
                header_IsVisible = value;
                OnPropertyChanged("Header_IsVisible");
            }
        }
        private CollectionViewViewMode? orders_CollectionViewMode;

        public CollectionViewViewMode? Orders_CollectionView_ViewMode
        {
            get { return orders_CollectionViewMode; }
            set
            {
                orders_CollectionViewMode = value;
                OnPropertyChanged();
            }
        }        
        #endregion Order List

        /// <summary>
        /// A true argument flips the temperatures-only filter and refetches; false only opens or
        /// closes the page's filter flyout without loading anything.
        /// </summary>
        private void ExecuteFilterTableOnly(bool onlyTemperatures)
        {
            IsBusy = true;
                        
            if (onlyTemperatures)
            {
                // toque no image only temperatures 
                FlyoutOrderFilter.OnlyTemperatures = !FlyoutOrderFilter.OnlyTemperatures;
                // Started without awaiting, so this method returns while the fetch is still
                // running.
                InitiateSyncWithFilters();
            }
            else
            {
                // toque no filtro 
                purchaseOrdersManager.FiltroSincronismoFlyout.IsPresented = !purchaseOrdersManager.FiltroSincronismoFlyout.IsPresented;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Fetches the next page with the current filters in append mode and reports any failure in
        /// an alert instead of throwing. After the try block it also stops and hides the page's
        /// Busy indicator, whether or not the fetch succeeded.
        /// </summary>
        public async Task InitiateSyncWithFilters()
        {
            try
            {
                IsBusy = true;
                                
                await GetOrders(false);
            }
            catch (Exception exc)
            {
                await purchaseOrdersManager.DisplayAlert(Resources.Alert, $"{Resources.MessageSynchronizingError} {exc.Message}", Resources.Close);
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }

            purchaseOrdersManager.Busy.IsRunning = false;
            purchaseOrdersManager.Busy.IsVisible = false;
        }

        private void ExecuteSelectAllCommand()
        {
            // Reads whichever list control matches the current view mode; if that control's
            // DataSource is not an ObservableCollection<Order>, the cast yields null and nothing
            // is changed.
            var selectedItems = Orders_CollectionView_ViewMode == CollectionViewViewMode.Card ? (purchaseOrdersManager.SfListView.DataSource as ObservableCollection<Order>) : (purchaseOrdersManager.SfListViewRow.DataSource as ObservableCollection<Order>);

            if (selectedItems != null)
            {
                // Works as a toggle: if any item is already selected, every item is cleared; only
                // when none is selected does every item get selected.
                var select = true;

                foreach (var item in selectedItems)
                {
                    if (item.IsSelected)
                    {
                        select = false;
                        break;
                    }
                }

                foreach (var item in selectedItems)
                {
                    item.IsSelected = select;
                }
            }
        }
        private void ExecuteCardTap(object card)
        {
            if (card != null)
            {
                cardIsExpanded = true;
            }
        }

        /// <summary>
        /// Asks the server whether a sync is allowed and, only on success, appends the next page of
        /// orders; a failed check shows the server's message instead.
        /// </summary>
        private async Task ExecuteDoSyncCommand()
        {
            if (!IsCheckingForRequiredActualizations)
            {
                IsCheckingForRequiredActualizations = true;
                IsBusy = true;

                try
                {
                    var checkSyncOnServerResult = await ApiRequests.CheckPurchaseOrderNorbemexAppSyncNeed();

                    if (checkSyncOnServerResult != null)
                    {
                        if (checkSyncOnServerResult.Success)
                        {
                            await GetOrders(false);
                        }
                        else
                        {
                            await purchaseOrdersManager.DisplayAlert(Resources.Validation, checkSyncOnServerResult.Message, Resources.Close);
                        }
                    }
                    else
                    {
                        // A null reply is turned into an exception so the general catch below
                        // shows it with the synchronizing-error prefix.
                        throw new Exception(Resources.MessageServerConnectionError);
                    }
                }
                catch (HttpRequestException)
                {
                    // Network failures get a dedicated no-internet message; every other exception
                    // falls through to the general alert.
                    await purchaseOrdersManager.DisplayAlert(Resources.Validation, Resources.MessageNoInternet, Resources.Close);
                }
                catch (Exception exc)
                {
                    await purchaseOrdersManager.DisplayAlert(Resources.Alert, $"{Resources.MessageSynchronizingError} {exc.Message}", Resources.Close);
                }
                finally
                {
                    IsCheckingForRequiredActualizations = false;
                    IsBusy = false;
                }
            }
        }

        
        /// <summary>
        /// With refreshList true the result replaces the list; with false it is appended after the
        /// orders already loaded. The request uses the shared Skip and Take and the warehouse id
        /// from GlobalSettings.
        /// </summary>
        public async Task GetOrders(bool refreshList)
        {
            IsBusy = true;

            if (refreshList)
            {
                purchaseOrdersManager.Tap_Flyout_Order_Cancel(null, null);
            }


            try
            {
                List<Order> list = null;
                var skipLocal = NorbemexApp.Current.Skip;
                var takeLocal = NorbemexApp.Current.Take;


                // The default filter sends only status, payment type and free text with null
                // dates; any other filter is posted with dates, suppliers, order types and product
                // and lot codes.
                if (FlyoutOrderFilter.UseDefaultFilter == true)
                {
                    list = await ApiRequests.GetPurchaseOrdersBatchsBreakdownAndMerge((int)GlobalSettings.Warehouse.Id, skipLocal, takeLocal, FlyoutOrderFilter.OrderStatusOption, FlyoutOrderFilter.PaymentType, null, null, FlyoutOrderFilter.FreeText);
                }
                else
                {
                    //post filter tem mais dados 
                    list = await ApiRequests.PostPurchaseOrdersBatchsBreakdownAndMerge((int)GlobalSettings.Warehouse.Id, skipLocal, takeLocal, FlyoutOrderFilter.OrderStatusOption, FlyoutOrderFilter.PaymentType, FlyoutOrderFilter.StartPeriodDate, FlyoutOrderFilter.EndPeriodDate, FlyoutOrderFilter.FreeText, FlyoutOrderFilter.Suppliers, FlyoutOrderFilter.OrderTypes, FlyoutOrderFilter.ProductAndLotCodes);
                }

                if (list != null)
                {
                    if (refreshList)
                    {
                        Orders = new ObservableCollection<Order>(list);

                        purchaseOrdersManager.SfListViewRow.DataSource = Orders;
                    }
                    else
                    {
                        foreach (var item in list)
                        {
                            // A page may begin with the same order that ended the previous one;
                            // when an incoming item's Id matches the current last order it
                            // replaces that entry instead of being added. Example: Orders ends
                            // with Id 42 and the page is [42, 43], so 42 is overwritten and 43 is
                            // appended. Only the last entry is compared, so a matching Id further
                            // back is added again.
                            if (Orders.Count > 0 && Orders[Orders.Count - 1].Id == item.Id)
                            {
                                Orders[Orders.Count - 1] = item;
                                continue;
                            }

                            Orders.Add(item);
                        }
                    }

                    // Skip grows by the page size that was requested, not by the number of items
                    // that came back: Skip 0 with Take 20 becomes 20 even if only 5 arrive. A null
                    // list leaves Skip unchanged.
                    NorbemexApp.Current.Skip += takeLocal;
                }

                if (Orders_CollectionView_ViewMode == CollectionViewViewMode.Card)
                {
                    // In card mode the first order is shown expanded after each load.
                    if (Orders.Count > 0)
                        Orders[0].IsCardExpanded = true;
                }
            }
            catch (Exception exc)
            {
                await purchaseOrdersManager.DisplayAlert(Resources.Alert, $"{Resources.MessageCompletingError} {exc.Message}", Resources.Close);
            }
            finally
            {
                IsBusy = false;
            }

            // Null when the row control's layout manager is not a DevExpress LinearLayout;
            // comparisons with a null int then come out false.
            var lastItemVisible = (purchaseOrdersManager.SfListViewRow.LayoutManager as DevExpress.XamarinForms.CollectionView.LinearLayout)?.LastVisibleItemIndex;
            
            
            // True when the last visible row comes before the last loaded order or when nothing is
            // loaded. Example: 30 orders with row 29 visible gives 29 < 29, which is false, so
            // with orders present this is false.
            var haveMoreBatch = (lastItemVisible < Orders.Count - 1) || Orders.Count == 0;

            // The two status labels are always set to opposite visibility, so exactly one of them
            // shows after each load.
            purchaseOrdersManager.SfListViewCollectionStatusNoMoreItems.IsVisible = !haveMoreBatch;
            purchaseOrdersManager.SfListViewCollectionStatusAllItemsLoaded.IsVisible = haveMoreBatch;
        }
        
        /// <summary>
        /// Approves every order currently marked IsSelected in Orders as one batch, after the user
        /// confirms. On success the list is reloaded in refresh mode, so the approved orders are
        /// read again from the server.
        /// </summary>
        private async Task ApprovePurchaseOrderAll()
        {
            IsBusy = true;

            try
            {
                var selectedOrders = Orders.Where(x => x.IsSelected).ToList();

                if (selectedOrders.Count > 0)
                {
                    // DisplayAlert with both accept and cancel buttons returns true only when the
                    // user taps Approve; cancelling ends the method without a request.
                    if (await purchaseOrdersManager.DisplayAlert(Resources.Attention, Resources.MessageConfirmActionWithCount, Resources.Approve, Resources.Cancel))
                    {
                        var resultApprove = await ApiRequests.ApprovePurchaseOrderBatch(selectedOrders);

                        if (resultApprove != null)
                        {
                            if (resultApprove.Success)
                            {
                                await this.GetOrders(true);
                            }
                            else
                            {
                                await this.purchaseOrdersManager.DisplayAlert(Resources.Validation, resultApprove.Message, Resources.Close);
                            }
                        }
                        else
                        {
                            await this.purchaseOrdersManager.DisplayAlert(Resources.Validation, Resources.MessageCompletingError, Resources.Close);
                        }
                    }
                }
                else
                {
                    await this.purchaseOrdersManager.DisplayAlert(Resources.Validation, Resources.MessageSelectAtLeastOne, Resources.Close);
                }
            }
            catch (HttpRequestException)
            {
                await this.purchaseOrdersManager.DisplayAlert(Resources.Validation, Resources.MessageNoInternet, Resources.Close);
            }
            catch (Exception exc)
            {
                await this.purchaseOrdersManager.DisplayAlert(Resources.Alert, $"{Resources.MessageSynchronizingError} {exc.Message}", Resources.Close);
            }
            finally
            {
                IsBusy = false;
            }
        }
        
    }
}
