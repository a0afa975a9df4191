/*
 * Backs a popup where the user takes a photo, picks a gallery image or picks a PDF, Word or Excel
 * document, can crop an image, and then saves the choice as an attachment. Every source ends up in
 * the same two properties: StringOfPathFile holds the full path and StringOfPathName the file
 * name, while ImageSourceToDisplay shows the picture or a document icon. Photos are first copied
 * into the app cache directory under a timestamp name by LoadPhotoAsync. EditIsPermitted gates the
 * crop command; it is switched on after a photo loads and off after any document pick. Saving
 * closes the popup and hands the path and name to subscribers of the
 * AttachmentReturnedFrom_PopUpSelectFile message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using GEOS.Resources;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace GEOS.ViewModels.Common
{
    public class PopUpSelectFileViewModel : BaseViewModel
    {
        private ImageSource _imageSourceToDisplay;
        /// <summary>
        /// Setting this also recomputes EditIsPermitted from the new value, so handlers that need a
        /// specific editing state set EditIsPermitted afterwards, as the photo and document
        /// handlers do.
        /// </summary>
        public ImageSource ImageSourceToDisplay
        {
            get => _imageSourceToDisplay;
            set
            {
                SetProperty(ref _imageSourceToDisplay, value);
                if (value != null && !value.Equals("pdf_image.png") && !value.Equals("empty.jpg"))
                { EditIsPermitted = true; }
                else
                { EditIsPermitted = false; }
            }
        }
        /// <summary>
        /// Each command is created on the first read of its property and then cached, so bindings
        /// always get the same instance.
        /// </summary>
        Command saveButton;
        Command takePicture;
        Command pickImage;
        Command pickFile;
        Command cropImageCommand;


        bool _editIsPermitted;
        string _stringOfPathFile;
        string _stringOfPathName;
        bool _fileBtnVisible;

        public ICommand SaveButton
        {
            get
            {
                if (saveButton == null)
                {
                    saveButton = new Command(PerformSaveButton);
                }
                return saveButton;
            }
        }

        public ICommand TakePicture
        {
            get
            {
                if (takePicture == null)
                {
                    takePicture = new Command(PerformTakePicture);
                }
                return takePicture;
            }
        }

        public ICommand PickImage
        {
            get
            {
                if (pickImage == null)
                {
                    pickImage = new Command(PerformPickImage);
                }
                return pickImage;
            }
        }
        public ICommand PickFile
        {
            get
            {
                if (pickFile == null)
                {
                    pickFile = new Command(PerformPickFile);
                }
                return pickFile;
            }
        }

        public ICommand CropImageCommand
        {
            get
            {
                return cropImageCommand ?? (cropImageCommand = new Command(CropImage));
            }
        }
 
        /// <summary>
        /// CropImage checks this flag, so cropping only starts while it is true.
        /// </summary>
        public bool EditIsPermitted
        {
            get => _editIsPermitted;
            set => SetProperty(ref _editIsPermitted, value);
        }

        /// <summary>
        /// Full path of the chosen file; while it is null, Save shows the NoPhoto alert instead of
        /// returning anything.
        /// </summary>
        public string StringOfPathFile
        {
            get => _stringOfPathFile;
            set => SetProperty(ref _stringOfPathFile, value);
        }

        /// <summary>
        /// Sent as the attachment's FileName: the generated timestamp name for photos and crops, or
        /// the picker's own file name for documents.
        /// </summary>
        public string StringOfPathName
        {
            get => _stringOfPathName;
            set => SetProperty(ref _stringOfPathName, value);
        }

        /// <summary>
        /// Besides storing the flag, this picks the popup Title: NewFile when the file button is
        /// shown, NewImage otherwise.
        /// </summary>
        public bool FileBtnVisible
        {
            get => _fileBtnVisible;
            set
            {
                SetProperty(ref _fileBtnVisible, value);
                if (value)
                {
                    Title = AppResources.NewFile;
                }
                else
                {
                    Title = AppResources.NewImage;
                }
            }
        }

        /// <summary>
        /// Starts on the empty placeholder with no path, so nothing can be saved until a source is
        /// chosen; the flag goes through the property so the title is set as well.
        /// </summary>
        public PopUpSelectFileViewModel(bool fileBtnVisible)
        {
            ImageSourceToDisplay = "empty.jpg";
            StringOfPathFile = null;
            StringOfPathName = null;
            FileBtnVisible = fileBtnVisible;
        }

        async void PerformSaveButton()
        {
            // Each command returns at once while GetBusyStatus reports Busy, so a second tap is
            // dropped.
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            if (StringOfPathFile != null && !ImageSourceToDisplay.Equals("empty.jpg"))
            {
                // The popup is closed before the message is sent, so subscribers react after it is
                // gone; the AttachmentITEM carries the current path and name.
                await PopupNavigation.Instance.PopAsync();
                MessagingCenter.Send(new AttachmentITEM()
                {
                    FilePath = StringOfPathFile,
                    FileName = StringOfPathName
                }, "AttachmentReturnedFrom_PopUpSelectFile");
            }
            else
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoPhoto, AppResources.Ok);
        }

        void PerformTakePicture()
        {

            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            // The capture runs in a lambda posted to the main thread, so the command returns at
            // once and any exception is handled by the lambda's own catch blocks.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var photo = await MediaPicker.CapturePhotoAsync();
                    if (photo != null)
                    {

                        // LoadPhotoAsync copies the picture into the cache and fills both path
                        // properties; the display then points at that copy, not at the picker's
                        // original.
                        await LoadPhotoAsync(photo);
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        await Task.Delay(200);
                        ImageSourceToDisplay = StringOfPathFile;
                        UserDialogs.Instance.HideLoading();
                        // Shows the crop hint unless it was turned off for good, then switches
                        // editing on explicitly, whatever the ImageSourceToDisplay setter decided.
                        CheckEditIsExplained();
                        EditIsPermitted = true;
                    }
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Feature Not Supported Exception, please contact support", AppResources.Ok);
                    // Each failure is shown to the user first and then sent to App Center crash
                    // tracking with the properties that SendDataToAppCenter returns.
                    Crashes.TrackError(fnsEx, await SendDataToAppCenter());
                }
                catch (PermissionException pEx)
                {
                    // A denied permission gets its own alert text instead of the generic error.
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PermissionExceptions, AppResources.Ok);
                    Crashes.TrackError(pEx, await SendDataToAppCenter());
                }
                catch (Exception e)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    Crashes.TrackError(e, await SendDataToAppCenter());
                    // Something went wrong
                }

            });
        }

        /// <summary>
        /// Same flow as PerformTakePicture, except that the photo comes from the gallery through
        /// PickPhotoAsync.
        /// </summary>
        void PerformPickImage()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var photo = await MediaPicker.PickPhotoAsync();
                    if (photo != null)
                    {
                        await LoadPhotoAsync(photo);
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);
                        await Task.Delay(200);
                        ImageSourceToDisplay = StringOfPathFile;
                        UserDialogs.Instance.HideLoading();
                        CheckEditIsExplained();
                        EditIsPermitted = true;
                    }
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Feature Not Supported Exception, please contact support", AppResources.Ok);
                    Crashes.TrackError(fnsEx, await SendDataToAppCenter());
                }
                catch (PermissionException pEx)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PermissionExceptions, AppResources.Ok);
                    Crashes.TrackError(pEx, await SendDataToAppCenter());
                }
                catch (Exception e)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    Crashes.TrackError(e, await SendDataToAppCenter());
                    // Something went wrong
                }

            });
        }

        async Task LoadPhotoAsync(FileResult photo)
        {
            var today = DateTime.Now;
            string nowString = GetDateString(today);
            // Takes the last four characters of the source path as the extension. "jpeg" has no
            // dot, so one is added, while ".jpg" or ".png" already include it: photo.jpeg becomes
            // IMG_<stamp>.jpeg and a.png becomes IMG_<stamp>.png. A path shorter than four
            // characters makes Substring throw, which lands in the caller's catch-all.
            string extension = photo.FullPath.Substring(photo.FullPath.Length - 4);
            if (string.Equals(extension, "jpeg"))
            {
                nowString = nowString + "." + extension;
            }
            else
            {
                nowString += extension;
            }

            string resultFullName = nowString;
            // save the file into local storage
            var newFile = Path.Combine(FileSystem.CacheDirectory, nowString);
            // Both streams are closed by the using blocks before the path properties are set.
            using (var stream = await photo.OpenReadAsync())
                using (var newStream = File.OpenWrite(newFile))
                    await stream.CopyToAsync(newStream);

            // The path is set only after the copy has completed, so the display and Save refer to
            // the finished cache copy.
            StringOfPathFile = newFile;
            StringOfPathName = resultFullName;
        }

        /// <summary>
        /// Joins year, month, day, hour, minute and second as plain integers with no padding or
        /// separator; for example, hour 9 and minute 5 add "95". The result changes at most once
        /// per second.
        /// </summary>
        public string GetDateString(DateTime today)
        {
            return "IMG_" + today.Year +  today.Month + today.Day + today.Hour + today.Minute + today.Second;
        }

        /// <summary>
        /// Runs only while EditIsPermitted is true and a path exists. It posts the cropper call to
        /// the main thread and hides the loading dialog right after posting, not when the crop
        /// ends.
        /// </summary>
        async void CropImage()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            if (EditIsPermitted)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(200);
                if (StringOfPathFile != null)
                {
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            {
                                // Crops the current file with a square frame. The continuation is
                                // scheduled on the synchronization context captured here, which
                                // belongs to the main thread, so the property updates below run on
                                // the UI thread.
                                await Controls.ImageCropper.ImageCropper.Current.Crop(
                                    new Controls.ImageCropper.CropSettings
                                    {
                                        CropShape = Controls.ImageCropper.CropSettings.CropShapeType.Square
                                    }
                                    , StringOfPathFile).ContinueWith(t =>
                                    {
                                        // A faulted or cancelled crop leaves the current image,
                                        // path and name unchanged.
                                        if (t.IsFaulted)
                                        {
                                            var exc = t.Exception;
                                        }
                                        else if (!t.IsCanceled && t.IsCompleted)
                                        {
                                            // t.Result is the cropped file's path. It is wrapped
                                            // in a FileResult to read FullPath, and the name is
                                            // built with the same four-character extension rule as
                                            // LoadPhotoAsync.
                                            var photo = new FileResult(t.Result);
                                            var today = DateTime.Now;
                                            string nowString = GetDateString(today);
                                            string extension = photo.FullPath.Substring(photo.FullPath.Length - 4);
                                            if (string.Equals(extension, "jpeg"))
                                            {
                                                nowString = nowString + "." + extension;
                                            }
                                            else
                                            {
                                                nowString += extension;
                                            }
                                            string resultFullName = nowString;
                                            // Display and path both switch to the cropped file, so
                                            // a later Save sends the crop rather than the
                                            // original.
                                            ImageSourceToDisplay = photo.FullPath;
                                            StringOfPathFile = photo.FullPath;
                                            StringOfPathName = resultFullName;
                                        }
                                    }, TaskScheduler.FromCurrentSynchronizationContext());
                            }
                        });

                    }
                }
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// The opt-out is stored in Preferences under CropAlert, so it lasts across launches. The
        /// hint vibrates for 250 ms and keeps appearing until the user taps the cancel button
        /// labelled DontShowAgain; OK leaves it enabled.
        /// </summary>
        public void CheckEditIsExplained()
        {
            bool cropAlert = Preferences.Get("CropAlert", false);

            if (!cropAlert)
            {
                Vibration.Vibrate(250);

                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = AppResources.EditInfo,
                    OkText = AppResources.Ok,
                    CancelText = AppResources.DontShowAgain,
                    Title = AppResources.Information,
                    OnAction = confirmed =>
                    {
                        if (!confirmed)
                        {
                            Preferences.Set("CropAlert", true);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Unlike the photo commands, this runs directly rather than through
        /// BeginInvokeOnMainThread, and the picked document is used at its own path instead of
        /// being copied into the cache.
        /// </summary>
        async void PerformPickFile()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
                return;
            // Limits the picker to PDF, Word (doc, docx) and Excel (xls, xlsx). iOS entries are
            // uniform type identifiers and Android entries are MIME types; no other platform has
            // an entry.
            var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                            { DevicePlatform.iOS, new[] { "com.adobe.pdf", "com.microsoft.word.doc",
                                "org.openxmlformats.wordprocessingml.document", "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } }, // or general UTType values
                            { DevicePlatform.Android, new[] { "application/pdf", "application/msword",
                            "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/vnd.ms-excel",
                            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } }, // or general MIME types
                                });
            PickOptions pickOptions = new PickOptions()
            {
                PickerTitle = AppResources.SelectFile,
                FileTypes = customFileType
            };
            try
            {

                var file = await FilePicker.PickAsync(pickOptions);

                // A null result means the picker was dismissed; returning here still runs the
                // finally block, which turns editing off and hides the loading dialog.
                if (file == null)
                    return;
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(200);
                StringOfPathFile = file.FullPath;
                StringOfPathName = file.FileName;
                // The icon is chosen from the file name's ending, ignoring case, so Report.PDF
                // gets pdf_image.png. A name matching none of the endings keeps the previous image
                // on screen, although the path and name have already been replaced.
                if (file.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
                {
                    ImageSourceToDisplay = "pdf_image.png";
                }
                else if (file.FileName.EndsWith("doc", StringComparison.OrdinalIgnoreCase) || file.FileName.EndsWith("docx", StringComparison.OrdinalIgnoreCase))
                {
                    ImageSourceToDisplay = "ic_word.png";
                }
                else if (file.FileName.EndsWith("xls", StringComparison.OrdinalIgnoreCase) || file.FileName.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    ImageSourceToDisplay = "ic_excel.png";
                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Documents cannot be cropped, so editing is forced off after every pick, whether
                // it succeeded or failed.
                if (EditIsPermitted)
                    EditIsPermitted = false;
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
