/*
 * Shows an attachment image in a popup and, for expense or technical-service attachments, lets the
 * user save it to the device gallery. The constructor binds the popup to itself and wires a close
 * command, plus a download command only when an image source is given. A download starts from a
 * confirmation dialog and goes to SaveImage, which checks or requests photo permission. SaveImage
 * then calls DownloadAttachment, which picks a URL from the attachment kind, fetches the bytes and
 * manages the loading indicator. SaveImage passes the bytes to the platform media service.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAttachment
    {
        APIServices api;
        public ImageSource Source { get; set; }
        public Command ClosePop { get; }
        public Command DownloadImage { get; }
        public string NameType { get; set; }

        /// <summary>
        /// These fields are set only when a source is given; DownloadAttachment reads them to build
        /// the request query.
        /// </summary>
        string FileName;
        bool IsHRM_Attach;
        bool IsTSM_Attach;
        int IDAttach;
        int? ID_OT;
        string PlantOwner;
        public bool DownloadIsAvailable { get; set; }

        public PopUpAttachment(ImageSource source, int idAttach, string nameType, string filename, bool isHRM_Attach, bool isTSM_Attach, int? idOT = null, string plantOwner = null)
        {
            InitializeComponent();
            api = new APIServices();
            // Sizes the popup to the main page height less 50, for example 850 on a page 900 high.
            popup.HeightRequest = Application.Current.MainPage.Height - 50;

            NameType = nameType;
            ClosePop = new Command(PerformClosePop);

            if (source != null)
            {
                Source = source;
                FileName = filename;
                IDAttach = idAttach;
                ID_OT = idOT;
                PlantOwner = plantOwner;
                IsHRM_Attach = isHRM_Attach;
                IsTSM_Attach = isTSM_Attach;

                // Download is offered only for the two attachment kinds that DownloadAttachment
                // can build a URL for.
                DownloadIsAvailable = (IsHRM_Attach || IsTSM_Attach);

                // When the source is null this command is never created and stays null.
                DownloadImage = new Command(PerformDownloadImage);
            }
            else
            {
                // Falls back to a placeholder image when no source was passed.
                Source = "empty.jpg";
            }
            // Set after every property is assigned, so the bindings read the final values.
            BindingContext = this;
        }

        public void PerformClosePop()
        {
            PopupNavigation.Instance.PopAsync();
        }

        public void PerformDownloadImage()
        {
            // OnAction runs after the dialog closes, and saving starts only when the user picks
            // Yes.
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.DownloadImageToGallery,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Save,
                OnAction = async (bool confirmed) =>
                {
                    if (confirmed)
                    {
                        await SaveImage();
                    }
                }
            });
        }

        async Task SaveImage()
        {
            PermissionStatus statusS = await Permissions.CheckStatusAsync<Permissions.Photos>();
            if (statusS.Equals(PermissionStatus.Granted))
            {
                // Starts as true and becomes false on a null result or an exception, so the
                // finally block shows the success alert only when the save call was reached.
                bool success = true;
                try
                {
                    byte[] bytes = await DownloadAttachment();

                    if (bytes != null)
                    {
                        DependencyService.Get<IMediaService>().SaveImageFromByte(bytes, FileName);
                    }
                    else
                    {
                        // A null result means DownloadAttachment already showed its own error or
                        // had no URL, so no second alert is shown here.
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    Crashes.TrackError(ex);
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
                finally
                {
                    if (success)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.SuccessDownloaded, AppResources.Ok);
                    }
                }
            }
            else if ((await Permissions.RequestAsync<Permissions.Photos>()).Equals(PermissionStatus.Granted))
            {
                await SaveImage();
            }
        }

        async Task<byte[]> DownloadAttachment()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            // The short delay lets the loading indicator appear before the request starts.
            await Task.Delay(50);

            byte[] fileBytes = null;

            HttpClient client = api.GetClient();
            string URL = api.GetURLString();

            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // If both flags are true, the expense endpoint wins.
            if (IsHRM_Attach)
            {
                URL += string.Format("Accounting/Employees/Expenses/Attachments?IdAttachment={0}", IDAttach);
            }
            else if (IsTSM_Attach)
            {
                URL += string.Format("TechnicalService/Orders/Attachment/Download?IdOT={0}&FileName={1}&PlantOwner={2}", ID_OT, FileName, PlantOwner);
            }
            else
            {
                // With neither flag set, no request is made and the caller receives null.
                UserDialogs.Instance.HideLoading();
                return null;
            }

            try
            {
                // The request runs on a thread-pool task and is blocked on with Result, so any
                // failure arrives wrapped in an AggregateException and lands in the catch.
                Task<HttpResponseMessage> taskRequest = Task.Run(async () =>
                {
                    return await client.GetAsync(string.Format(URL, "1"));
                });

                HttpResponseMessage responseResbondMW = taskRequest.Result;
                if (responseResbondMW != null && responseResbondMW.IsSuccessStatusCode)
                {
                    string ext = null;
                    // Maps the content type to a file extension. Other types leave ext null, so
                    // the name gets no extension, and a missing Content-Type header throws into
                    // the catch.
                    switch (responseResbondMW.Content.Headers.ContentType.MediaType)
                    {
                        case "image/bmp":
                            ext = ".bmp";
                            break;
                        case "image/gif":
                            ext = ".gif";
                            break;
                        case "image/jpeg":
                            ext = ".jpg";
                            break;
                        case "image/jpg":
                            ext = ".jpg";
                            break;
                        case "image/png":
                            ext = ".png";
                            break;
                    }

                    // Builds a cache path from the Content-Disposition text plus the extension and
                    // creates an empty file there. The returned bytes are read from the response,
                    // not from this file.
                    string name = responseResbondMW.Content.Headers.ContentDisposition?.ToString();
                    string path = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(name + ext));
                    FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    stream.Dispose();

                    fileBytes = Task.Run(async () =>
                    {
                        return await responseResbondMW.Content.ReadAsByteArrayAsync();
                    }).Result;
                    return fileBytes;
                }
                else
                {
                    // On a non-success status the error alert is shown and fileBytes stays null.
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Any exception shows the no-connection popup with the exception and reports it to
                // crash tracking.
                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
                Crashes.TrackError(ex);
            }
            finally
            {
                // The finally block also runs after the early return of the bytes, so the loading
                // indicator is hidden on every path that reached the try.
                await Task.Delay(50);
                UserDialogs.Instance.HideLoading();
            }

            return fileBytes;
        }
    }
}
