/*
 * Shows an image full screen in a popup titled with a reference and, when the caller passes a
 * CachedImage, offers to save it to the device gallery. The constructor sizes the frame from the
 * main page and chooses the image source. Tapping the download icon asks for confirmation, then
 * Download checks or requests photo permission, fetches the bytes of a URI source over HTTP and
 * hands them to the platform media service.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using GEOS.Resources;
using GEOS.Services;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUp_FullScreenImage
    {
        /// <summary>
        /// Reference and cachedImage are set only when a CachedImage is passed in. Download uses
        /// cachedImage, and it is reached through the download icon, which is visible only in that
        /// case.
        /// </summary>
        private string Reference;
        private CachedImage cachedImage;

        public PopUp_FullScreenImage(string reference, CachedImage imageReceived, ImageSource imageSource)
        {
            InitializeComponent();
            // The frame height is the main page height less 50, so an 800 high page gives 750.
            frameOfImage.HeightRequest = Application.Current.MainPage.Height - 50;
            frameOfImage.WidthRequest = Application.Current.MainPage.Width;
            referenceTitle.Text = reference;
            if (imageReceived != null)
            {
                cachedImage = imageReceived;
                Reference = reference;
                image.Source = imageReceived.Source;
                downloadIcon.IsVisible = true;
            }
            else
            {
                image.Source = imageSource;
                downloadIcon.IsVisible = false;
            }
        }

        private void DownloadButton_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Message = AppResources.DownloadImageToGallery,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Save,
                OnAction = async (confirmed) =>
                {
                    if (confirmed)
                    {
                        await Download();
                    }
                }
            });
        }

        public async Task Download()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Photos>();
            if (status.Equals(PermissionStatus.Granted))
            {
                bool success = true;
                try
                {
                    // Only URI sources are downloaded. Any other source skips the save but leaves
                    // success true, so the success alert still appears.
                    if (cachedImage.Source is UriImageSource)
                    {
                        var url = ((UriImageSource)cachedImage.Source).Uri;
                        byte[] contents = null;

                        using (var client = new HttpClient())
                        {
                            contents = await client.GetByteArrayAsync(url);
                        }

                        // Time parts are not zero padded, so reference A1 at 9:05:07 gives
                        // Ref_A1_957.png.
                        string imageName = $"Ref_{Reference}_{DateTime.Now.Hour}{DateTime.Now.Minute}{DateTime.Now.Second}.png";

                        DependencyService.Get<IMediaService>().SaveImageFromByte(contents, imageName);
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    Crashes.TrackError(ex);
                    await Application.Current.MainPage.DisplayAlert("Error", "Error saving image, please contact support", "Ok");
                }
                finally
                {
                    if (success)
                        await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.SuccessDownloaded, AppResources.Ok);
                }
            }
            else
            {
                // If the request is granted, Download runs again, rechecks permission and saves. A
                // denial ends silently.
                var status2 = await Permissions.RequestAsync<Permissions.Photos>();
                if (status2.Equals(PermissionStatus.Granted))
                {
                    await Download();
                }
            }
        }

        void ClosePop(object sender, EventArgs e)
        {
            // The pop is started but not awaited.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
