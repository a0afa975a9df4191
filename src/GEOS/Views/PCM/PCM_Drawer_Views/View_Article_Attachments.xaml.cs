/*
 * Shows a grid of article attachments and, when a row's tap gesture fires, finds the matching
 * attachment by Id and asks the user to confirm. On confirmation it downloads the file from the
 * API and opens it in-app as a PDF. The list given to the constructor is both the grid's source
 * and the lookup used by taps, so both refer to one list object. Download failures show a
 * connection popup and are reported to App Center.
 */
using DevExpress.XamarinForms.DataGrid;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.PCM_Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Article_Attachments : ContentView
    {
        private APIServices api;
        /// <summary>
        /// Same list instance as the grid's ItemsSource; tap parameters are resolved against it.
        /// </summary>
        private readonly List<AttachmentArticle> DocumentAttachments;

        public View_Article_Attachments(List<AttachmentArticle> attachments)
        {
            api = new APIServices();

            InitializeComponent();

            grid_attachments.ItemsSource = attachments;

            DocumentAttachments = attachments;
        }

        void OpenPDF_Tapped(System.Object sender, System.EventArgs e)
        {
            AttachmentArticle selectedDocument = null;

            // The tap's parameter is expected to carry the attachment Id.
            var eventParameter = ((TappedEventArgs)e).Parameter;

            foreach (AttachmentArticle document in DocumentAttachments)
            {
                // Compares by string form, so an Id of 42 matches a parameter of either 42 or
                // "42".
                if (string.Equals(document.Id.ToString(), eventParameter.ToString()))
                {
                    selectedDocument = document;
                    // The first match wins; later attachments with the same Id are never chosen.
                    break;
                }
            }

            if (selectedDocument != null)
            {
                // Confirm returns immediately; the download only starts inside OnAction when the
                // user answers Yes.
                Acr.UserDialogs.UserDialogs.Instance.Confirm(new Acr.UserDialogs.ConfirmConfig
                {
                    Message = $"{AppResources.OpenConnDocument}: {selectedDocument.DisplayFileName} ?",
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            await OpenPDF(selectedDocument);
                        }
                    }
                });
            }
            else
            {
                Application.Current.MainPage.DisplayAlert(AppResources.Error, "An error has occurred while trying to find the document, please contact support.", AppResources.Ok);
            }
        }

        private async Task OpenPDF(AttachmentArticle document)
        {
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);

                var httpClient = api.GetClient();

                // Appends the endpoint to the base URL, e.g. attachment Id 7 gives
                // "Warehouse/Articles/Attachment?IdAttachment=7" after the base.
                string url = api.GetURLString() + string.Format("Warehouse/Articles/Attachment?IdAttachment={0}", document.Id);

                var stream = await httpClient.GetStreamAsync(url);

                if (stream.CanRead)
                {
                    // The response is buffered fully in memory before being handed to the
                    // save-and-view call.
                    using (var ms = new System.IO.MemoryStream())
                    {
                        await stream.CopyToAsync(ms);

                        // Always uses the PDF MIME type, whatever the file name's extension.
                        await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(document.DisplayFileName, "application/pdf", ms, PDFOpenContext.InApp);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Some error occurred while trying open pdf, please contact support.", AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                // Any failure, including network errors from GetStreamAsync, lands here.
                var pageInformation = new PopUpNoConnection(null, null, e);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageInformation);

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            finally
            {
                // Runs on success and failure alike, so the loading overlay is always dismissed.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }
    }
}
