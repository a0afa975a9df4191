/*
 * Backs a popup that edits or deletes one spare part of a job service. The constructor copies the
 * part's quantity into Quantity, whose setter keeps QuantityError true for any value of zero or
 * below. Save sends an edit request only when the quantity differs from the part's and is valid,
 * then writes the new quantity back into the shared part object and closes the popup. Delete asks
 * the API to remove the part and, on success, broadcasts the part through MessagingCenter before
 * closing. Both commands do nothing while the view model reports busy, and both report failures to
 * App Center after showing a no-connection popup.
 */
using DevExpress.XamarinForms.CollectionView;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using GEOS.Models;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using GEOS.Resources;
using GEOS.Services;
using System.Threading.Tasks;
using GEOS.Models.TSM.Orders;
using GEOS.ViewModels.Common;
using GEOS.Views;

namespace GEOS.ViewModels.TSM.Services
{
    public class PopUp_EditPart_ViewModel : BaseViewModel
    {
        #region ATTRIBUTES

        APIServices api;
        private string Plant;

        #endregion

        #region PROPERTIES

        private int _quantity;

        private bool _quantityError;

        #endregion

        #region CONSTRUCTOR

        public PopUp_EditPart_ViewModel(Parts_FindService part, string plant)
        {
            api = new APIServices();
            SelectedPart = part;
            // Goes through the setter, so a part that arrives with quantity 0 starts with
            // QuantityError already set.
            Quantity = part.Quantity;
            Plant = plant;
        }

        #endregion

        #region COMMANDS

        private Command saveButton;
        private Command deleteButton;

        public Parts_FindService SelectedPart { get; set; }

        /// <summary>
        /// The setter keeps QuantityError in step: entering 0 sets it, entering 3 afterwards clears
        /// it, and a positive value with no error leaves the flag untouched.
        /// </summary>
        public int Quantity
        {
            get
            {
                return _quantity;
            }

            set
            {
                SetProperty(ref _quantity, value);

                if (value > 0 && QuantityError)
                {
                    QuantityError = false;
                }
                else if (value <= 0)
                {
                    QuantityError = true;
                }
            }
        }

        public bool QuantityError
        {
            get
            {
                return _quantityError;
            }

            set
            {
                SetProperty(ref _quantityError, value);
            }
        }

        public ICommand SaveButton
        {
            get
            {
                return saveButton ??
                    (saveButton = new Command(PerformSaveButton));
            }
        }

        public ICommand DeleteButton
        {
            get
            {
                return deleteButton ??
                    (deleteButton = new Command(PerformDeleteButton));
            }
        }

        async void PerformSaveButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            // An unchanged quantity needs no request, so the else branch just closes the popup; a
            // changed but invalid quantity does nothing and leaves the popup open.
            if (Quantity != SelectedPart.Quantity)
            {
                if (!QuantityError)
                {
                    GenericResponse PutResponse = null;

                    try
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Editing);
                        await Task.Delay(50);
                        EditSparePartModel body = new EditSparePartModel
                        {
                            article_id = SelectedPart.ArticleId,
                            quantity = Quantity
                        };
                        // The body carries the article id and the new quantity, while the part Id
                        // and Plant pick the record to edit.
                        PutResponse = await api.EditSparePartInJobService_TSM(Plant, SelectedPart.Id, body);

                    }
                    catch (Exception error)
                    {
                        PopUpNoConnection popUp = new PopUpNoConnection(null, null, error);
                        await PopupNavigation.Instance.PushAsync(popUp);

                        #region sendDataToAppCenter

                        Exception e = error;
                        var properties = await SendDataToAppCenter();

                        Crashes.TrackError(e, properties);
                        #endregion
                    }
                    finally
                    {
                        // A non-null response counts as success: only then is the new quantity
                        // copied into SelectedPart, the object the caller passed in, and the popup
                        // closed. The loading dialog is hidden in every case.
                        if (PutResponse != null)
                        {
                            SelectedPart.Quantity = Quantity;
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        await Task.Delay(50);
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
            else
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
        }

        async void PerformDeleteButton()
        {
            if (GetBusyStatus() == BusyStatus.Busy) return;

            bool DeleteResponse = false;

            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Deleting);
                await Task.Delay(50);
                // DeleteResponse stays false if the call throws, so the finally block below treats
                // an exception like a refused delete.
                DeleteResponse = await api.DeletePartFromJobService_TSM(SelectedPart.Id, Plant);

            }
            catch (Exception error)
            {
                PopUpNoConnection popUp = new PopUpNoConnection(null, null, error);
                await PopupNavigation.Instance.PushAsync(popUp);

                #region sendDataToAppCenter

                Exception e = error;
                var properties = await SendDataToAppCenter();

                Crashes.TrackError(e, properties);
                #endregion
            }
            finally
            {
                if (DeleteResponse)
                {
                    // Subscribers to RemovePart_Services receive the deleted part itself as the
                    // message sender.
                    MessagingCenter.Send(SelectedPart, "RemovePart_Services");
                    await PopupNavigation.Instance.PopAsync(true);
                }
                else
                {
                    await Task.Delay(50);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        #endregion
    }
}
