/*
 * Captures a drawn signature and submits it as a Base64 PNG through the API's SignPO call, either
 * for a single order or for a list of orders. The constructor chooses the mode from its arguments.
 * The button handler encodes the image and sends one request per site in list mode. It then
 * reports the result, closes this popup and notifies other pages through MessagingCenter. An empty
 * signature leaves the popup open.
 */
using Acr.UserDialogs;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.SRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpToSign : PopupPage
    {
        GEOS.Services.APIServices api;
        GEOS.ViewModels.Common.BaseViewModel baseViewModel;

        /// <summary>
        /// Bound from the XAML through BindingContext; it runs PerformClosePop.
        /// </summary>
        public Command ClosePop { get; }
        public System.Collections.Generic.List<Models.SRM.Order> OrdersToSign { get; set; }
        public GEOS.Models.SRM.OrderALLInfo UniqueOrder { get; set; }
        public int NumberOrders { get; set; }
        public bool IsMultiple { get; set; }

        public PopUpToSign(System.Collections.Generic.List<Models.SRM.Order> orders, GEOS.Models.SRM.OrderALLInfo uniqueOrder)
        {
            api = new GEOS.Services.APIServices();
            baseViewModel = new BaseViewModel();

            InitializeComponent();

            // Single mode applies only when uniqueOrder is given and orders is null. Every other
            // combination, including both being given, takes the list path and ignores
            // uniqueOrder.
            if (uniqueOrder != null && orders == null)
            {
                IsMultiple = false;
                OrdersToSign = null;
                UniqueOrder = uniqueOrder;

                // Only the single-order path hides the UserDialogs loading indicator here.
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                IsMultiple = true;
                OrdersToSign = orders;
                UniqueOrder = null;
                NumberOrders = orders.Count;
            }
            ClosePop = new Command(PerformClosePop);
            BindingContext = this;
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Any call is ignored unless GetBusyStatus returns 1.
            if (baseViewModel.GetBusyStatus() == BusyStatus.Busy)
                return;

            UserDialogs.Instance.ShowLoading(AppResources.Signing);
            await Task.Delay(100);

            bool success = true;
            // When set, the finally block skips the result alert, the page removal and the
            // notifications, so the popup stays open for another try.
            bool isSignEmpty = false;
            try
            {
                string userFullName = await SecureStorage.GetAsync("NameUser");
                // A null stream is treated as an empty signature in the else branch below.
                var signImageStream = await signature.GetImageStreamAsync(SignatureImageFormat.Png);

                if (signImageStream != null)
                {
                    byte[] signData;

                    using (MemoryStream memory = new MemoryStream())
                    {
                        signImageStream.CopyTo(memory);
                        signData = memory.ToArray();
                    }

                    string Base64Sign = Convert.ToBase64String(signData);

                    if (IsMultiple)
                    {
                        // Sends one SignPO call per TeltarexSite. For example, orders 4 and 7 at
                        // site A and order 9 at site B give "4,7" for A and "9" for B.
                        var grouping = OrdersToSign.GroupBy(o => o.TeltarexSite);

                        foreach (var group in grouping)
                        {
                            string idsOrder = "";

                            foreach (var order in group)
                            {
                                idsOrder += string.Format("{0},", order.Id);
                            }

                            // Every GroupBy group has at least one order, so idsOrder always ends
                            // with a comma that can be removed.
                            string idsWithoutLastComma = idsOrder.Remove(idsOrder.Length - 1);
                            var response = await api.SignPO(Base64Sign, idsWithoutLastComma, userFullName, group.Key);

                            // A null response marks failure and stops the remaining sites. Calls
                            // already made for earlier sites are not undone.
                            if (response == null)
                            {
                                success = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        var response = await api.SignPO(Base64Sign, UniqueOrder.Id.ToString(), userFullName, UniqueOrder.TeltarexSite);

                        if (response == null)
                            success = false;
                    }

                }
                else
                {
                    isSignEmpty = true;
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.SignEmpty, AppResources.Ok);

                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // After this, the finally block still shows the error alert and removes this page,
                // on top of the pushed PopUpNoConnection.
                success = false;

                Crashes.TrackError(ex);

                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
            }
            finally
            {
                if (!isSignEmpty)
                {
                    if (success == false)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ErrorSigning, AppResources.Ok);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.SuccessSign, AppResources.Ok);
                    }

                    // The page is removed only after the user dismisses the result alert. Loading
                    // is hidden after removal.
                    await PopupNavigation.Instance.RemovePageAsync(this);

                    UserDialogs.Instance.HideLoading();

                    if(success)
                    {
                        if(IsMultiple)
                        {
                            // List mode also sets a preference flag alongside its message. Single
                            // mode only sends its own message.
                            Preferences.Set("IsNeededReLoadPOList", true);
                            MessagingCenter.Send(this, "SuccessSigned_POManagerPage");
                        }
                        else
                        {
                            MessagingCenter.Send(this, "SuccessSigned_InfoPOPage");
                        }
                    }
                }
            }
        }
        public void PerformClosePop()
        {
            // The PopAsync call is not awaited.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
