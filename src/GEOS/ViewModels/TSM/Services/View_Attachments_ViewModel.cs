/*
 * Shows, adds, removes and opens the attachments of one technical-service job in a list bound to
 * the view, with a flag pair that switches between the list and an empty-state view. The
 * constructor splits the job's attachment records into image and document items; the new-file
 * command opens a file-picker popup and waits for its message to upload the picked file. Removal
 * asks for confirmation, deletes on the server and then from both lists, while tapping an image
 * opens a viewer popup and tapping a PDF downloads and opens it. Every entry point returns early
 * while the view model reports itself busy.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.Common;
using GEOS.Views.HRM.Expenses;
using Microsoft.AppCenter.Crashes;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.TSM.Services
{
    public class View_Attachments_ViewModel : BaseViewModel
    {
        /// <summary>
        /// Created once in the constructor and used for the upload, delete and PDF download calls.
        /// </summary>
        private APIServices api;
        private string Plant;
        private string PartNumber;
        private int Id_Ot;
        /// <summary>
        /// The caller's own list, not a copy: uploads add to it and deletions remove from it, so
        /// the caller sees the changes.
        /// </summary>
        private List<Models.Attachment> Attachments;

        /// <summary>
        /// Bound items built from Attachments; kept in step with it by the upload and delete paths.
        /// </summary>
        private ObservableCollection<AttachmentITEM> _attachmentList;
        public ObservableCollection<AttachmentITEM> AttachmentList
        {
            get { return _attachmentList; }
            set {
                SetProperty(ref _attachmentList, value, nameof(AttachmentList));
            }
        }
        private bool _visible_haveAttachments;
        public bool Visible_HaveAttachments
        {
            get { return _visible_haveAttachments; }
            set {
                SetProperty(ref _visible_haveAttachments, value, nameof(Visible_HaveAttachments));
                // Keeps the two flags opposite, so the view only ever sets
                // Visible_HaveAttachments.
                Visible_NoAttachments = !value;
            }
        }
        private bool _visible_NoAttachments;
        public bool Visible_NoAttachments
        {
            get { return _visible_NoAttachments; }
            set {
                SetProperty(ref _visible_NoAttachments, value, nameof(Visible_NoAttachments));
            }
        }

        /// <summary>
        /// Extensions checked as plain suffixes without a dot, case-insensitive; any name ending in
        /// one of these is shown as a document with an icon, and every other name is treated as an
        /// image.
        /// </summary>
        readonly List<string> FileTypes = new List<string> { "pdf", "xls", "xlsx", "doc", "docx" };

        public View_Attachments_ViewModel(List<Models.Attachment> attachments, int year, string code,
            string partNumber, string plant, int idOT)
        {
            api = new APIServices();

            AttachmentTapped = new Command<AttachmentITEM>(PerformAttachmentClicked);
            RemoveAttachment = new Command<AttachmentITEM>(PerformRemoveAttachment);
            AttachmentList = new ObservableCollection<AttachmentITEM>();

            Id_Ot = idOT;
            Attachments = attachments;
            Plant = plant;
            PartNumber =  partNumber;
            // With attachments present, LoadAttachments sets the visibility flags itself.
            if (attachments != null && attachments.Count > 0)
            {
                LoadAttachments(year, code);
            }
            else
            {
                // With a null or empty list nothing is loaded. The drawer hands an empty list
                // rather than null, so a later upload adds to the job's own list.
                Visible_HaveAttachments = false;
            }
        }

        private void LoadAttachments(int year, string code)
        {
            foreach(Models.Attachment attachment in Attachments)
            {
                // Records with a null or empty file name are skipped and never become list items.
                if (!string.IsNullOrEmpty(attachment.FileName))
                {
                    if (attachment.FileName.EndsWith(";"))
                    {
                        // Drops one trailing separator, e.g. "photo.jpg;" becomes "photo.jpg"; the
                        // record itself is changed, so the shared list keeps the trimmed name for
                        // later name matching.
                        attachment.FileName = attachment.FileName.Substring(0, attachment.FileName.Length - 1);
                    }
                    // E.g. "Report.PDF" matches "pdf" and becomes a document with the PDF icon;
                    // "site.jpg" matches nothing and is loaded as a remote image.
                    bool isFile = FileTypes.Any(type => attachment.FileName.EndsWith(type, StringComparison.OrdinalIgnoreCase));
                    // Images get a remote source built from the year, job code, file name and
                    // plant, cached for half an hour; documents get no image source.
                    AttachmentList.Add(new AttachmentITEM
                    {
                        FileName = attachment.FileName,
                        IsFile = isFile,                                                                                                                                                                                                                                                                                                                                                                        
                        IsImage = !isFile,
                        ImageSource = isFile ? null : new UriImageSource()
                        {
                            Uri = new Uri(string.Format("https://api.teltarex.example/GEOS/Images.aspx?filepath=/Working%20Orders/{0}/{1}/Additional%20Information/{2}&Plant={3}",
                                year, code, attachment.FileName, Plant)),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = true
                        },
                        FileIcon = isFile ? GetFileIcon(attachment.FileName) : null
                    });
                }
            }
            // Sets the flag in both branches so Visible_NoAttachments is updated either way.
            if (AttachmentList.Count > 0)
            {
                Visible_HaveAttachments = true;
            }
            else
            {
                Visible_HaveAttachments = false;
            }
        }

        private async Task PostAttachment(AttachmentITEM att)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            UserDialogs.Instance.ShowLoading(AppResources.Sending);
            await Task.Delay(50);
            GenericResponse PostResponse = null;
            try
            {
                // Drops the handler subscribed by PerformButtonNewClicked before posting, so one
                // picked file triggers one upload; the next click subscribes again.
                MessagingCenter.Unsubscribe<AttachmentITEM>(this, "AttachmentReturnedFrom_PopUpSelectFile");
                 // The current user's ID is read from secure storage on each upload.
                 PostResponse = await api.PostNewAttachment_TSM(att.FilePath, att.FileName, PartNumber, Plant, await SecureStorage.GetAsync("UserID"));
            }
            catch (Exception exc)
            {
                // Failures show the no-connection popup and are reported to App Center;
                // PostResponse stays null, so nothing is added below.
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, exc));
                Crashes.TrackError(exc, await SendDataToAppCenter());
            }
            finally
            {
                // Any non-null response counts as success; its contents are not inspected.
                if (PostResponse != null)
                {
                    bool isFile = FileTypes.Any(type => att.FileName.EndsWith(type, StringComparison.OrdinalIgnoreCase));
                    AttachmentITEM Attachment = new AttachmentITEM
                    {
                        ImageSource = isFile ? null : att.FilePath,
                        FileName = att.FileName,
                        IsFile = isFile,
                        IsImage = !isFile,
                        FileIcon = isFile ? GetFileIcon(att.FileName) : null
                    };
                    AttachmentList.Add(Attachment);
                    // Only the file name is stored in the shared list, matching how
                    // RemoveAttachmentFromService looks records up.
                    Attachments.Add(new Models.Attachment() { FileName = att.FileName });
                    // Covers the first upload into an empty list, switching from the empty-state
                    // view to the list.
                    if (Visible_HaveAttachments == false)
                    {
                        Visible_HaveAttachments = true;
                    }
                    await Task.Delay(100);
                }
                await Task.Delay(150);
                // Runs on success and failure alike, so the loading dialog is always closed.
                UserDialogs.Instance.HideLoading();
            }
        }

        private async void PerformButtonNewClicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // The popup receives this view model; the chosen file comes back through the message
            // subscribed below, not as a return value.
            PopUpSelectFile popUpSelect = new PopUpSelectFile(this, true);
            await PopupNavigation.Instance.PushAsync(popUpSelect, true);
            // Subscribed after the popup is shown; the handler posts whatever AttachmentITEM
            // arrives under this message key.
            MessagingCenter.Subscribe<AttachmentITEM>(this, "AttachmentReturnedFrom_PopUpSelectFile",
                async (AttachmentITEM photo) =>
                {
                    await PostAttachment(photo);
                });
        }

        Command buttonNewClicked;
        public ICommand ButtonNewClicked
        {
            get
            {
                // Created on first access and reused after that.
                return buttonNewClicked
                    ?? (buttonNewClicked = new Xamarin.Forms.Command(PerformButtonNewClicked));
            }
        }

        private async void PerformAttachmentClicked(AttachmentITEM attachment)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // Images open in the attachment popup with the job ID and plant; PDFs ask before
            // downloading; spreadsheets and Word files have no tap action here.
            if (attachment.IsImage)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAttachment(
                    attachment.ImageSource, attachment.ID, AppResources.Image, attachment.FileName, false, true, Id_Ot, Plant));
            }
            else if (attachment.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig()
                {
                    Message = AppResources.OpenConnDocument + ": " + attachment.FileName + " ?",
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            IsBusy = false;
                            await LoadAndOpenPDF(attachment);
                        }
                    }
                });
            }
        }
        
        private void PerformRemoveAttachment(AttachmentITEM attachment)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // Deletion runs only after the user confirms; cancelling leaves both lists untouched.
            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Message = AppResources.YouWantRemove + " '" + attachment.FileName + "' " + AppResources.FromService,
                OkText = AppResources.Yes,
                CancelText = AppResources.No,
                Title = AppResources.Remove,
                OnAction = async (confirmed) => 
                {
                    if (confirmed)
                    {
                        IsBusy = false;
                        await RemoveAttachmentFromService(attachment);
                    }
                }
            });
        }

        private async Task RemoveAttachmentFromService(AttachmentITEM attachment)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            // Zero means the user ID has not been loaded yet, so it is fetched before calling the
            // delete endpoint.
            if (UserID == 0)
            {
                await GetUserID();
            }
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Deleting);
                await Task.Delay(100);

                // The server delete is keyed by part number, file name and plant; a false result
                // leaves both lists unchanged and shows no message.
                bool Response = await api.DeleteAttachmentFromService_TSM(PartNumber, attachment.FileName, Plant, UserID);
                if (Response)
                {
                    AttachmentList.Remove(attachment);
                    // Matches by exact, case-sensitive file name and removes only the first record
                    // found, so a duplicate name leaves the other records in place.
                    var AttachmentFromApi = Attachments.FirstOrDefault(a => string.Equals(a.FileName, attachment.FileName));
                    if (AttachmentFromApi != null)
                    {
                        Attachments.Remove(AttachmentFromApi);
                    }
                    await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.AttachmentSuccessfullyDeleted, AppResources.Ok);
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, exc));
            }
            finally
            {
                // Checked in finally so the empty-state view appears once the last item is gone,
                // even if the success alert failed.
                if (AttachmentList.Count == 0)
                {
                    Visible_HaveAttachments = false;
                }
                await Task.Delay(100);
                UserDialogs.Instance.HideLoading();
            }
        }
        
        public Command<AttachmentITEM> AttachmentTapped { get; }

        public Command<AttachmentITEM> RemoveAttachment { get; }

        private async Task LoadAndOpenPDF(AttachmentITEM document)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(150);

                HttpClient Client = api.GetClient();
                // The download address joins the service base URL with the job ID, file name and
                // owning plant as query values.
                string url = api.GetURLString() + "TechnicalService/Orders/Attachment/Download?" +
                    $"IdOT={Id_Ot}&FileName={document.FileName}&PlantOwner={Plant}";
               
                Stream streamToReadFrom = await Client.GetStreamAsync(url);
                // A stream that cannot be read gets a generic error alert instead of an attempt to
                // open it.
                if (streamToReadFrom.CanRead)
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // The whole response is buffered in memory before it is handed to the
                        // viewer, which saves the file under its own name and opens it inside the
                        // app.
                        await streamToReadFrom.CopyToAsync(memoryStream);

                        await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(document.FileName,
                            "application/pdf",
                            memoryStream,
                            PDFOpenContext.InApp);
                    }
                }
                else
                {
                   await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
            }
            catch (Exception exc)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, exc));
                Crashes.TrackError(exc, await SendDataToAppCenter());
            }
            finally
            {
                await Task.Delay(150);
                UserDialogs.Instance.HideLoading();
            }
        }

        private string GetFileIcon(string path)
        {
            // Suffix checks mirror FileTypes; "xlsx" does not end in "xls", so both spellings of
            // each type need their own test, e.g. "plan.xlsx" fails the first test and passes the
            // second.
            if (path.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
            {
                return "pdf_image.png"; 
            }
            else if (path.EndsWith("xls", StringComparison.OrdinalIgnoreCase) || path.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
            {
                return "ic_excel.png";
            }
            else if (path.EndsWith("doc", StringComparison.OrdinalIgnoreCase) || 
                path.EndsWith("docx", StringComparison.OrdinalIgnoreCase))
            {
                return "ic_word.png";
            }
            // Devuelve icono en blanco
            return "empty.jpg";
        }
    }
}
