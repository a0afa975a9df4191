/*
 * Drives a drawer-style page that shows one packing box in three sections: information, contents
 * and photos. When the page appears with no box set, the box is read back as JSON from secure
 * storage. LoadInfo then fills the information fields and the attachment list and shows the
 * information view. Tapping a drawer entry recolors the entries and swaps ContentView to the
 * matching view, building the work-order grouping of contents on the first visit only. The search
 * bar filters that grouping after a debounce, and new photos arrive from a popup through
 * MessagingCenter before being posted and appended to AttachmentsList.
 */
using Acr.UserDialogs;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Models.WMS.Packing;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Views;
using GEOS.Views.Common;
using GEOS.Views.HRM.Expenses;
using GEOS.Views.WMS.Packing.DrawerViews;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.WMS.Packing
{
    /// <summary>
    /// Each drawer view receives this instance in its constructor and binds to the properties at
    /// the end of the class.
    /// </summary>
    public class BoxDrawerManagerViewModel : Common.BaseViewModel
    {
        APIServices api;
        /// <summary>
        /// Built once in LoadInfo and reused whenever the Information entry is tapped again. The
        /// Contents and Photos views are created anew on every tap.
        /// </summary>
        ContentView InformationSection;

        #region Model

        ContentView _contentView;
        bool _isVisible;
        string _drawerTitle;
        ObservableCollection<DrawerItem> _drawerItems;
        Command drawerItemTapped;
        public WMS_Box SelectedBoxInfo { get; set; }
        EnumeratedItem _customerInfo;
        EnumeratedItem _originOfContents;
        EnumeratedItem _dimensions_LxWxH;
        string _stackableText;
        string _closedText;
        ObservableCollection<WorkOrderGroup> _grouped_BoxContentsToDisplay;
        /// <summary>
        /// Unfiltered grouping built by GroupBoxContents; null means it has not been built yet.
        /// Search results are always derived from this list, not from the displayed collection.
        /// </summary>
        List<WorkOrderGroup> Grouped_BoxContents;
        bool _havePhotosVisible;
        bool _noPhotosVisible;
        ObservableCollection<AttachmentITEM> _attachmentsList;
        Command btnNewPhotoClicked;
        public Command<AttachmentITEM> AttachmentTapped { get; }

        #endregion

        /// <summary>
        /// Replaced on every search keystroke; cancelling the previous source is how an older
        /// search that is still waiting learns that it is stale.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        public BoxDrawerManagerViewModel()
        {
            api = new APIServices();

            // Ids 0, 1 and 2 match the cases in PerformDrawerItemTapped. Each Source ends in a
            // four-letter color suffix that AdjustDrawer swaps, so new entries must keep that
            // shape.
            DrawerItems = new ObservableCollection<DrawerItem>
            {
                new DrawerItem { Id = 0, Name = AppResources.Information, Source = "ic_conn_prop_blue", IsSelected = true, ColorHTML="#00509F" },
                new DrawerItem { Id = 1, Name = AppResources.Contents, Source = "ic_drawer_contents_gray", IsSelected = false, ColorHTML="#FF747474" },
                new DrawerItem { Id = 2, Name = AppResources.Photos, Source = "ic_drawer_photos_gray", IsSelected = false, ColorHTML="#FF747474" }
            };
            DrawerTitle = AppResources.Information;
            AttachmentTapped = new Command<AttachmentITEM>(PerformAttachmentClicked);
        }

        /// <summary>
        /// Refreshes the impersonation banner on every appearance but reloads the box only when
        /// SelectedBoxInfo is null, so a view model that already holds a box keeps its loaded
        /// state.
        /// </summary>
        public async void OnAppearing()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            if (SelectedBoxInfo == null)
            {
                await DeserializeBoxTapped(); //Just to retreive it again if page closed
            }
        }

        /// <summary>
        /// Reads the box JSON stored under WMS_BoxInProgressTapped. A missing or empty value, or
        /// any exception, counts as an error: an alert is shown and navigation goes back one level.
        /// On success it also removes the jsonServiceReport_toEdit entry, sets the title from the
        /// box number and continues into LoadInfo, so LoadInfo only ever runs with a box present.
        /// </summary>
        async Task DeserializeBoxTapped()
        {
            bool error = false;
            try
            {
                string json_BoxTapped = await SecureStorage.GetAsync("WMS_BoxInProgressTapped");
                if (string.IsNullOrEmpty(json_BoxTapped))
                {
                    error = true;
                }
                else
                {
                    SelectedBoxInfo = JsonConvert.DeserializeObject<WMS_Box>(json_BoxTapped);
                }
            }
            catch (Exception ex)
            {

                Crashes.TrackError(ex, await SendDataToAppCenter());
                error = true;
            }
            finally
            {
                if (!error)
                {
                    SecureStorage.Remove("jsonServiceReport_toEdit");
                    Title = "Box " + SelectedBoxInfo.Number;
                    await LoadInfo();
                }
                else
                {
                    // Handle error case (optional): navigate back
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        /// <summary>
        /// Maps SelectedBoxInfo into display items. A null Customer gives an empty plant and flag.
        /// Otherwise the flag image name is built from the country ISO-2 code, for example Iso2
        /// "FR" gives flag_FR.png. OriginOfContents serves both as the text and inside its flag
        /// name.
        /// </summary>
        async Task LoadInfo()
        {
            bool error = false;
            try
            {
                CustomerInfo = new EnumeratedItem
                {
                    Namel18N = SelectedBoxInfo.Customer != null ? SelectedBoxInfo.Customer.Plant : string.Empty,
                    ImagePath = SelectedBoxInfo.Customer != null ? "flag_" + SelectedBoxInfo.Customer.Country.Iso2 + ".png" : string.Empty
                };
                OriginOfContents = new EnumeratedItem
                {
                    Namel18N = SelectedBoxInfo.OriginOfContents,
                    ImagePath = "flag_" + SelectedBoxInfo.OriginOfContents + ".png"
                };
                // Values are shown as length x width x height, so 60, 40 and 30 give "60 x 40 x
                // 30". The text is empty when SizeInCm is null.
                Dimensions_LxWxH = new EnumeratedItem
                {
                    ImagePath = "ic_boxDimensions.png",
                    Namel18N = SelectedBoxInfo.SizeInCm != null ? string.Format("{0} x {1} x {2}", SelectedBoxInfo.SizeInCm.Length, SelectedBoxInfo.SizeInCm.Width, SelectedBoxInfo.SizeInCm.Height) : string.Empty,
                };
                StackableText = SelectedBoxInfo.IsStackable ? AppResources.Yes : AppResources.No;
                ClosedText = SelectedBoxInfo.IsClosed ? AppResources.Yes : AppResources.No;

                // A new collection is created on every load, so attachments of a previously shown
                // box are not kept. With null Attachments it stays empty, and the Photos tab then
                // sets HavePhotosVisible to false.
                AttachmentsList = new ObservableCollection<AttachmentITEM>();
                if (SelectedBoxInfo.Attachments != null)
                {
                    foreach (Attachment item in SelectedBoxInfo.Attachments)
                    {
                        // Each remote image is cached for half an hour. Its address is built from
                        // the box Id and the attachment file name.
                        AttachmentsList.Add(new AttachmentITEM
                        {
                            ID = item.Id,
                            FileName = item.FileName,
                            ImageSource = new UriImageSource
                            {
                                Uri = new Uri("https://images.example/GEOS/Images.aspx?filepath=/Images/PackingBoxes/18/" + SelectedBoxInfo.Id + "/" + item.FileName),
                                CacheValidity = TimeSpan.FromHours(0.5),
                                CachingEnabled = true
                            },
                            IsImage = true
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                error = true;
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                if (!error)
                {
                    // The information view is created only on success and only after every field
                    // above is set, so its bindings find values on first display.
                    InformationSection = new View_Box_Information(this);
                    ContentView = InformationSection;
                    IsVisible = true;
                    await Task.Delay(100); // artificial delay to give time for display
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // Handle error case (optional): navigate back
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                    await Shell.Current.GoToAsync("..");
                }
            }
        }

        /// <summary>
        /// Taps on the entry that is already selected are ignored. DrawerTitle changes only when no
        /// exception reached the catch, so a failed switch keeps the old title, while the drawer
        /// highlight may already have moved.
        /// </summary>
        private async void PerformDrawerItemTapped(DrawerItem item)
        {
            if (!item.IsSelected)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);
                await Task.Delay(50);

                bool allOk = true;
                try
                {
                    // AdjustDrawer catches its own exceptions and navigates back, so most failures
                    // there do not reach the catch below.
                    await AdjustDrawer(item.Id);

                    switch (item.Id)
                    {
                        case 0:
                            Device.BeginInvokeOnMainThread(()=> { ContentView = InformationSection; });
                            break;
                        case 1:
                            // Grouping runs once per view model. Later visits reuse it, including
                            // the image sources already set on the items.
                            if(Grouped_BoxContents==null)
                            {
                                await GroupBoxContents();
                            }
                            Device.BeginInvokeOnMainThread(()=> { ContentView = new View_Box_Contents(this); });
                            break;
                        case 2:
                            // Recomputed on each visit from the current count, because
                            // PostNewPhoto may have added items. The setter also updates
                            // NoPhotosVisible.
                            HavePhotosVisible = AttachmentsList.Count > 0;
                            Device.BeginInvokeOnMainThread(()=> { ContentView = new View_Box_Photos(this); });
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, await SendDataToAppCenter());
                    allOk = false;
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }

                if(allOk)
                {
                    DrawerTitle = item.Name;
                }

                await Task.Delay(250); //To give it some time to the drawer to animate it closed and not take all the resources for itself
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Selects the tapped entry and deselects the previously selected one; all other entries
        /// keep their state. The icon swap drops the last four characters and appends the new
        /// color, so ic_drawer_contents_gray becomes ic_drawer_contents_blue. This relies on both
        /// suffixes being four letters long. The 150 ms delay in finally runs after an error too.
        /// </summary>
        private async Task AdjustDrawer(int idSelected)
        {
            try
            {
                //Adjust Drawer item to new one
                foreach (DrawerItem item in DrawerItems)
                {
                    if (item.Id == idSelected)
                    {
                        item.IsSelected = true;
                        item.ColorHTML = "#00509F";
                        item.Source = item.Source.Substring(0, item.Source.Length - 4) + "blue";
                    }
                    else if (item.IsSelected)
                    {
                        item.IsSelected = false;
                        item.ColorHTML = "#FF747474";
                        item.Source = item.Source.Substring(0, item.Source.Length - 4) + "gray";
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                Crashes.TrackError(ex, await SendDataToAppCenter());

                //Go back
                await Shell.Current.GoToAsync("..");
            }
            finally
            {
                await Task.Delay(150);
            }
            
        }

        /// <summary>
        /// Gives each content item an article image address built from its Reference, URL-encoded
        /// as Reference/Reference.jpg and cached for an hour. The items are then grouped by
        /// WorkOrder, and the groups keep the order in which each work order first appears.
        /// </summary>
        private async Task GroupBoxContents()
        {
            try
            {
                foreach (WMS_BoxContent item in SelectedBoxInfo.Contents)
                {
                    item.ImageSource = new UriImageSource
                    {
                        Uri = new Uri("https://images.example/GEOS/Images.aspx?filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(item.Reference + "/" + item.Reference + ".jpg")), //Reference in this case is article code
                        CacheValidity = TimeSpan.FromHours(1),
                    };
                    // Quantities of three or more digits get a wider column: 100 gives 52, while
                    // 99 gives 26.
                    item.ItemsQty_ColumnWidht = item.Quantity > 99 ? 52 : 26;
                }
                Grouped_BoxContents = SelectedBoxInfo.Contents.GroupBy(c => c.WorkOrder)
                                                              .Select(g => new WorkOrderGroup(g.Key, g)).ToList();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                // The displayed collection is a separate copy, so a search can clear and refill it
                // without changing Grouped_BoxContents.
                Grouped_BoxContentsToDisplay = new ObservableCollection<WorkOrderGroup>(Grouped_BoxContents);
                await Task.Delay(150);
            }
        }

        /// <summary>
        /// Called when Text Changed in SearchBar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null new text stops here without touching the display. Whitespace-only text is
            // treated like empty text and restores the full list.
            string searchTerm = e.NewTextValue;
            if (searchTerm == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }

            // Cancel previous search if typing
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            // Small delay for debounce
            await Task.Delay(500);

            // Only the last keystroke within 500 ms passes this check, because every newer
            // keystroke cancelled this token. Typing "ab" quickly lets only the search for "ab"
            // continue.
            if (token.IsCancellationRequested)
            {
                return;
            }
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(150);

            if (searchTerm != string.Empty)
            {
                // A single character neither filters nor restores the list, although the loading
                // dialog is still shown and hidden.
                if (searchTerm.Count() > 1)
                {
                    searchTerm = searchTerm.ToLowerInvariant();

                    // 🔹 Filter on background thread
                    List<WorkOrderGroup> filteredGroupedBoxContents;
                    try
                    {
                        // Each Reference is lowercased, trimmed and stripped of diacritics, and
                        // the term is lowercased and stripped of diacritics. The term "ce"
                        // therefore matches the reference "CÉ12". Groups left with no match are
                        // dropped.
                        filteredGroupedBoxContents = await Task.Run(() =>
                            Grouped_BoxContents.Select(group => new WorkOrderGroup(
                                    group.WorkOrder,
                                    group.Where(item => item.Reference.ToLowerInvariant().Trim().RemoveDiacritics().Contains(searchTerm.RemoveDiacritics()))
                                ))
                            .Where(g => g.Any()) // Keep only groups with matches
                            .ToList(),
                            token); // Pass cancellation token
                    }
                    catch (OperationCanceledException)
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                    // The token given to Task.Run only stops a filter that has not started yet,
                    // and a running filter still finishes. This check discards such a result so
                    // that the newer search fills the display instead.
                    if (!token.IsCancellationRequested)
                    {
                        Grouped_BoxContentsToDisplay.Clear();
                        foreach (var item in filteredGroupedBoxContents)
                            Grouped_BoxContentsToDisplay.Add(item);
                    }
                }
            }
            else
            {
                // Empty text replaces the collection with a new copy of the full grouping instead
                // of refilling it in place.
                Grouped_BoxContentsToDisplay = new ObservableCollection<WorkOrderGroup>(Grouped_BoxContents);
            }
            await Task.Delay(150);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Returns when busy. The subscription for the popup result is registered after the popup
        /// is pushed, and its handler posts the photo. PostNewPhoto removes the subscription in its
        /// finally block once a photo has been handled.
        /// </summary>
        private async void PerformBtnNewPhotoClicked()
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            PopUpSelectFile _PopUpSelectFile = new PopUpSelectFile(this, false);
            await PopupNavigation.Instance.PushAsync(_PopUpSelectFile, true);

            MessagingCenter.Subscribe<AttachmentITEM>(this, "AttachmentReturnedFrom_PopUpSelectFile", async photo =>
            {
                await PostNewPhoto(photo);
            });
        }

        /// <summary>
        /// Uploads the photo for the selected box to the warehouse stored in preferences, using a
        /// fixed default when none is saved. Only a non-null response adds the photo locally, with
        /// its local file path as the image source and no ID. When the upload is attempted, the
        /// refresh flag for the boxes-in-progress list is set and the subscription removed whether
        /// it succeeded, failed or returned null.
        /// </summary>
        async Task PostNewPhoto(AttachmentITEM photo)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            // Display Loading modal
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Sending);
                await Task.Delay(50);

                GenericResponse save = await api.PostNewPhoto_WMS(photo.FilePath, photo.FileName, Preferences.Get("PreferedWarehouse_WMS", "EWHQ"), SelectedBoxInfo.Id);

                if (save != null)
                {
                    AttachmentITEM attachment_item = new AttachmentITEM
                    {
                        ImageSource = photo.FilePath,
                        FileName = photo.FileName,
                        IsImage = true
                    };

                    AttachmentsList.Add(attachment_item);

                    // Turning this on also hides the no-photos state through the property setter.
                    if (!HavePhotosVisible)
                    {
                        HavePhotosVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpNoConnection(null, null, ex), true);
                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                Preferences.Set("WMS_BoxesInProgress_NeedRefresh", true);
                MessagingCenter.Unsubscribe<AttachmentITEM>(this, "AttachmentReturnedFrom_PopUpSelectFile");
                await Task.Delay(150);
                UserDialogs.Instance.HideLoading();
            }

        }

        /// <summary>
        /// Returns when busy. Only image attachments open a preview; it receives the image source,
        /// ID, title and file name, and other attachment types are ignored.
        /// </summary>
        private async void PerformAttachmentClicked(AttachmentITEM attachment)
        {
            if (GetBusyStatus() == BusyStatus.Busy)
            {
                return;
            }

            if (attachment.IsImage)
            {
                PopUpAttachment _PopUpAttachment = new PopUpAttachment(attachment.ImageSource, attachment.ID, AppResources.Image, attachment.FileName, false, false);
                await PopupNavigation.Instance.PushAsync(_PopUpAttachment, true);
            }
        }

        #region Public Properties

        public ContentView ContentView
        {
            get => _contentView;
            set => SetProperty(ref _contentView, value);
        }

        public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }
        public string DrawerTitle { get => _drawerTitle; set => SetProperty(ref _drawerTitle, value); }
        public ObservableCollection<DrawerItem> DrawerItems { get => _drawerItems; set => SetProperty(ref _drawerItems, value); }
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand DrawerItemTapped => drawerItemTapped ??= new Command<DrawerItem>(PerformDrawerItemTapped);

        public EnumeratedItem CustomerInfo { get => _customerInfo; set => SetProperty(ref _customerInfo, value); }
        public EnumeratedItem OriginOfContents { get => _originOfContents; set => SetProperty(ref _originOfContents, value); }
        public EnumeratedItem Dimensions_LxWxH { get => _dimensions_LxWxH; set => SetProperty(ref _dimensions_LxWxH, value); }
        public string StackableText { get => _stackableText; set => SetProperty(ref _stackableText, value); }
        public string ClosedText { get => _closedText; set => SetProperty(ref _closedText, value); }
        public ObservableCollection<WorkOrderGroup> Grouped_BoxContentsToDisplay { get => _grouped_BoxContentsToDisplay; set => SetProperty(ref _grouped_BoxContentsToDisplay, value); }
        /// <summary>
        /// Setting this always sets NoPhotosVisible to the opposite value, which keeps the two
        /// flags inverse. Setting NoPhotosVisible directly does not update this one.
        /// </summary>
        public bool HavePhotosVisible
        {
            get => _havePhotosVisible;
            set
            {
                SetProperty(ref _havePhotosVisible, value);
                NoPhotosVisible = !value;
            }
        }
        public bool NoPhotosVisible { get => _noPhotosVisible; set => SetProperty(ref _noPhotosVisible, value); }
        public ObservableCollection<AttachmentITEM> AttachmentsList { get => _attachmentsList; set => SetProperty(ref _attachmentsList, value); }
        /// <summary>
        /// Created lazily on first access, like DrawerItemTapped.
        /// </summary>
        public ICommand BtnNewPhotoClicked => btnNewPhotoClicked ??= new Command(PerformBtnNewPhotoClicked);
        #endregion
    }
}
