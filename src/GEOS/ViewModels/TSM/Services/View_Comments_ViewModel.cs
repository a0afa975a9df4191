/*
 * Backs a screen that lists the comments of one job, lets the signed-in user post, edit and delete
 * their own comments, and filters the list by author and by date range. The constructor takes the
 * job's comments and converts them once into AllComments, the master list, while CommentsToDisplay
 * holds the subset currently shown. Posting, editing and deleting go through APIServices, and only
 * a successful response updates the local lists, so the screen stays in step with the server.
 * Filter criteria can be changed freely but take effect only when ApplyFilter turns them into
 * FiltersList balloons and DisplayFilteredComments rebuilds the shown list from AllComments. A
 * FromDate equal to MinDate and a ToDate equal to MaxDate mean "no date filter".
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.TSM.Orders;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Crashes;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.TSM.Services
{
    public class View_Comments_ViewModel : BaseViewModel
    {
        #region Services
        /// <summary>
        /// Single client used for the edit, post and delete calls made by this view model.
        /// </summary>
        APIServices api;
        #endregion

        #region Attributes
        /// <summary>
        /// Compared with each comment's CreatorID to decide ownership in LongPress, and sent as
        /// author or modifier id to the server.
        /// </summary>
        int UserId;

        /// <summary>
        /// Plant is passed to every API call; Code is only needed when posting a new comment.
        /// </summary>
        string Plant;
        string Code;
        /// <summary>
        /// Read lazily from SecureStorage on the first send and then reused to build the sender's
        /// photo URL.
        /// </summary>
        string UserCode;

        /// <summary>
        /// The constructor stores the caller's list itself, so the posts, edits and deletes done
        /// here also change that list.
        /// </summary>
        List<UserComment_FindService> UserComments;

        bool _haveComments;
        bool _dontHaveComments;

        /// <summary>
        /// Master list of converted comments; filtering always starts from it, so an item removed
        /// here is gone from every later view.
        /// </summary>
        List<CommentToDisplay> AllComments;
        /// <summary>
        /// Built from AllComments' elements, so both lists hold the same CommentToDisplay objects
        /// and changing one object's text shows in both.
        /// </summary>
        ObservableCollection<CommentToDisplay> _commentsToDisplay;

        CommentToDisplay _commentToEdit;

        /// <summary>
        /// Distinct comment authors offered to the user filter; SelectedUser is null when no author
        /// filter is chosen.
        /// </summary>
        List<EnumeratedItem> _usersList;
        EnumeratedItem _selectedUser;

        /// <summary>
        /// The earliest and latest comment times found at load; FromDate and ToDate start at these
        /// values, and a date filter counts only when they differ.
        /// </summary>
        bool _hasErrorDates;
        DateTime _fromDate;
        DateTime _toDate;
        DateTime _minDate;
        DateTime _maxDate;

        /// <summary>
        /// One balloon per applied criterion; its Type must be "selectedUser", "fromDate" or
        /// "toDate" to match the switch in PerformRemoveFromFilter.
        /// </summary>
        ObservableCollection<FilterBallon> _filtersList;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the initial state from the comments already fetched; userComments must not be
        /// null, because its Count is read at once.
        /// </summary>
        public View_Comments_ViewModel(string code, string plant, int userID, List<UserComment_FindService> userComments)
        {
            // Exposes the current culture's short date pattern rather than a fixed format, so
            // dates follow the device settings.
            FormatDate = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            FiltersList = new ObservableCollection<FilterBallon>();

            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);
            LongPressCommand = new Command<CommentToDisplay>(LongPress);

            api = new APIServices();

            Plant = plant;
            UserId = userID;
            Code = code;

            UserComments = userComments;

            // Loading needs at least one comment, because LoadCommentsToDisplay seeds MinDate and
            // MaxDate from the first element.
            if (UserComments.Count > 0)
            {
                if (CommentsToDisplay == null || CommentsToDisplay.Count == 0)
                {
                    LoadCommentsToDisplay();
                }

                HaveComments = true;
            }
            else
            {
                // An empty but non-null collection lets a first posted comment be added straight
                // to CommentsToDisplay.
                CommentsToDisplay = new ObservableCollection<CommentToDisplay>();
                HaveComments = false;
            }
        }
        #endregion

        #region AsyncMethods
        /// <summary>
        /// Converts UserComments into display items, collects distinct authors and finds the date
        /// range, then publishes the result. Being async void, it runs synchronously up to its
        /// first await, which only happens in the error path.
        /// </summary>
        private async void LoadCommentsToDisplay()
        {
            try
            {
                PermissionToOpenFilter = true;

                AllComments = new List<CommentToDisplay>();
                UsersList = new List<EnumeratedItem>();

                // Min and max both start at the first comment's time, so the loop below only has
                // to widen the range.
                MinDate = DateTime.ParseExact(UserComments[0].CreationTime, "yyyy-MM-dd HH:mm:ss", null);
                MaxDate = DateTime.ParseExact(UserComments[0].CreationTime, "yyyy-MM-dd HH:mm:ss", null);
                foreach (UserComment_FindService comment in UserComments)
                {
                    // CreationTime must match this exact pattern; any other form throws
                    // FormatException, which ends the loop and goes to the catch below.
                    DateTime commentTime = DateTime.ParseExact(comment.CreationTime, "yyyy-MM-dd HH:mm:ss", null);

                    AllComments.Add(new CommentToDisplay
                    {
                        CommentID = comment.Id,
                        Date = comment.CreationTime,
                        DateToDisplay = commentTime.ToShortDateString() + " " + commentTime.ToShortTimeString(),
                        CreatorID = comment.Creator.Id,
                        CreatorName = comment.Creator.FullName,
                        CreatorPhoto = new UriImageSource
                        {
                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + comment.Creator.LinkedEmployee.Code + ".png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                            CachingEnabled = true
                        },
                        Comment = comment.Contents
                    });

                    // Keeps one entry per creator Id, in order of first appearance; later comments
                    // by the same author add nothing.
                    if (!UsersList.Any(u => u.Id == comment.Creator.Id))
                    {
                        UsersList.Add(
                            new EnumeratedItem
                            {
                                Id = comment.Creator.Id,
                                Namel18N = comment.Creator.FullName,
                                ImageURL = new UriImageSource { Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + comment.Creator.LinkedEmployee.Code + ".png"), CacheValidity = TimeSpan.FromHours(0.5), CachingEnabled = true },
                            }
                        );
                    }

                    if (commentTime < MinDate)
                    {
                        MinDate = commentTime;
                    }

                    if (commentTime > MaxDate)
                    {
                        MaxDate = commentTime;
                    }
                }

                // FromDate is set while ToDate is still default, so its date check is skipped;
                // setting ToDate next runs the comparison and clears HasErrorDates.
                FromDate = MinDate;
                ToDate = MaxDate;
            }
            catch (Exception ex)
            {
                // The error is reported with extra properties and the user is alerted; the finally
                // block still publishes whatever was converted.
                Dictionary<string, string> properties = await SendDataToAppCenter();
                Crashes.TrackError(ex, properties);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                // Runs on success and failure alike, so after an exception the list shows the
                // comments converted before the failing one.
                CommentsToDisplay = new ObservableCollection<CommentToDisplay>(AllComments);
            }
        }

        /// <summary>
        /// Sends the typed text either as an edit of CommentToEdit or as a new comment, depending
        /// on EditMode. The text is ignored while busy or when it is empty after trimming.
        /// </summary>
        private async void PerformSendButtonClicked()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                // The trimmed text is written back, so a whitespace-only entry becomes empty and
                // nothing is sent.
                CommentText = CommentText?.Trim();
                if (!string.IsNullOrEmpty(CommentText))
                {
                    if (string.IsNullOrEmpty(UserCode))
                    {
                        UserCode = await SecureStorage.GetAsync("UserCode");
                    }

                    if (EditMode == true)
                    {
                        // When the text is unchanged nothing is sent, and edit mode stays on until
                        // closed.
                        if (CommentToEdit != null && !CommentToEdit.Comment.Equals(CommentText))
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.Editing);
                            // Awaiting the short delay yields to the UI loop, so the loading
                            // dialog can appear before the request starts; the same pattern recurs
                            // in the other actions.
                            await System.Threading.Tasks.Task.Delay(100);

                            GenericResponse response = null;
                            DateTime now = DateTime.Now;
                            try
                            {
                                CommentModelToPUT comment_to_PUT = new CommentModelToPUT
                                {
                                    Comment = CommentText,
                                    ModificationDate = now.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture),
                                    ModifierId = UserId
                                };

                                response = await api.TSM_EditCommentInJobService(Plant, CommentToEdit.CommentID, comment_to_PUT);
                            }
                            catch (Exception fail)
                            {
                                Crashes.TrackError(fail);

                                PopUpNoConnection popup = new PopUpNoConnection(null, null, fail);
                                await PopupNavigation.Instance.PushAsync(popup, true);
                            }
                            finally
                            {
                                // Local data changes only when the server reports success; a
                                // failed or thrown call leaves the old text in place.
                                if (response != null && response.success)
                                {
                                    // CommentToEdit is the same object held in AllComments and
                                    // CommentsToDisplay, so this one assignment updates both
                                    // lists.
                                    CommentToEdit.Comment = CommentText;
                                    UserComment_FindService comment = UserComments.FirstOrDefault(c => c.Id == CommentToEdit.CommentID);
                                    if (comment != null)
                                    {
                                        comment.Contents = CommentText;
                                    }
                                }

                                // Setting EditMode to false also clears CommentText and
                                // CommentToEdit through its setter, whatever the outcome.
                                EditMode = false;
                                await System.Threading.Tasks.Task.Delay(200);
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.Sending);
                        await System.Threading.Tasks.Task.Delay(100);

                        DateTime now = DateTime.Now;
                        // Uses the same pattern that LoadCommentsToDisplay and
                        // DisplayFilteredComments parse with, so the new comment can later be
                        // date-filtered.
                        string creationTime = now.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                        PostCommentResponse response = null;
                        try
                        {
                            CommentBodyToPost commentBody = new CommentBodyToPost
                            {
                                user_id = UserId,
                                datetime = creationTime,
                                comment = CommentText
                            };

                            response = await api.PostNewCommentInJobService_TSM(Code, Plant, commentBody);
                        }
                        catch (Exception fail)
                        {
                            Crashes.TrackError(fail);

                            PopUpNoConnection popup = new PopUpNoConnection(null, null, fail);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        finally
                        {
                            // The new comment is added to CommentsToDisplay and to AllComments,
                            // so it stays in view when filters are applied or cleared.
                            if (response != null && response.success)
                            {
                                // The sender's display name comes from secure storage, since the
                                // server response is only read for the new comment's ID.
                                string userName = await SecureStorage.GetAsync("NameUser");

                                CommentsToDisplay.Add
                                (
                                    new CommentToDisplay
                                    {
                                        CommentID = response.Comment.ID,
                                        CreatorID = UserId,
                                        CreatorName = userName,
                                        Date = creationTime,
                                        DateToDisplay = (DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString()),
                                        CreatorPhoto = new UriImageSource
                                        {
                                            Uri = new Uri("https://api.company.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + UserCode + ".png"),
                                            CacheValidity = TimeSpan.FromHours(0.5),
                                            CachingEnabled = false // To force to download it again
                                        },
                                        Comment = CommentText
                                    }
                                );
                                // The item just added is also stored in the master list, so it
                                // survives the next filter rebuild; the null check covers a screen
                                // that started with no comments.
                                AllComments?.Add(CommentsToDisplay.Last());

                                UserComments.Add
                                (
                                    new UserComment_FindService
                                    {
                                        Id = response.Comment.ID,
                                        CreationTime = creationTime,
                                        Creator = new Creator_FindService
                                        {
                                            Id = UserId,
                                            FullName = userName,
                                            LinkedEmployee = new LinkedEmployee_FindService
                                            {
                                                Code = UserCode
                                            }
                                        },
                                        Contents = CommentText
                                    }
                                );

                                // The input is cleared only after a successful post, so a failed
                                // send keeps the text for another try.
                                CommentText = string.Empty;

                                // The first comment on an empty screen switches the view from the
                                // empty state to the list.
                                if (!HaveComments)
                                {
                                    HaveComments = true;
                                }
                            }
                            await System.Threading.Tasks.Task.Delay(200);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offers Edit and Remove only for comments created by the current user; long presses on
        /// other people's comments do nothing.
        /// </summary>
        private void LongPress(CommentToDisplay comment)
        {
            if (comment.CreatorID == UserId)
            {
                Vibration.Vibrate(100);

                ActionSheetConfig buttons = new ActionSheetConfig();

                buttons.SetCancel(AppResources.Cancel, null, null);
                buttons.Add(AppResources.Edit, () => PerformEditComment(comment));
                // The action sheet callback awaits the removal, so the delete request, list
                // updates and loading dialog run in order.
                buttons.Add(AppResources.Remove, async () => await PerformRemoveComment(comment.CommentID));
                UserDialogs.Instance.ActionSheet(buttons);
            }
        }

        /// <summary>
        /// Deletes a comment on the server and, on success, removes it from all three local lists.
        /// Nothing runs while the view model is busy.
        /// </summary>
        private async System.Threading.Tasks.Task PerformRemoveComment(int Id)
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                UserDialogs.Instance.ShowLoading(AppResources.Deleting);
                await System.Threading.Tasks.Task.Delay(100);

                bool response = false;
                try
                {
                    response = await api.DeleteCommentInJobService_TSM(Id, Plant);
                }
                catch (Exception fail)
                {
                    Crashes.TrackError(fail);

                    PopUpNoConnection popup = new PopUpNoConnection(null, null, fail);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
                finally
                {
                    if (response)
                    {
                        // Single requires the Id to appear exactly once in CommentsToDisplay and
                        // in UserComments; RemoveAll on AllComments accepts any count.
                        CommentsToDisplay.Remove(CommentsToDisplay.Single(c => c.CommentID == Id));
                        AllComments?.RemoveAll(c => c.CommentID == Id);
                        UserComments.Remove(UserComments.Single(c => c.Id == Id));

                        // Removing the last visible comment switches the view to the empty state,
                        // even when it only emptied a filtered view.
                        if (CommentsToDisplay.Count < 1 && HaveComments == true)
                        {
                            HaveComments = false;
                        }
                    }
                    // The loading dialog is hidden whether or not the delete succeeded.
                    await System.Threading.Tasks.Task.Delay(150);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// EditMode is set first because its setter only clears the text when turned off; the
        /// comment's text is then copied into the input for editing.
        /// </summary>
        private void PerformEditComment(CommentToDisplay comment)
        {
            EditMode = true;
            CommentText = comment.Comment;
            CommentToEdit = comment;
        }

        /// <summary>
        /// Leaving edit mode goes through the EditMode setter, which discards the typed text and
        /// the edit target.
        /// </summary>
        private void PerformCloseEditMode()
        {
            EditMode = false;
        }

        /// <summary>
        /// Rebuilds CommentsToDisplay from AllComments using SelectedUser, FromDate and ToDate. A
        /// comment is shown only if it passes every active criterion.
        /// </summary>
        private async System.Threading.Tasks.Task DisplayFilteredComments()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await System.Threading.Tasks.Task.Delay(100);

            // With no balloons left, the cleared collection is replaced by a full copy of
            // AllComments; otherwise it is refilled in place below.
            CommentsToDisplay.Clear();

            if (FiltersList.Count == 0)
            {
                CommentsToDisplay = new ObservableCollection<CommentToDisplay>(AllComments);
            }
            else
            {
                try
                {
                    foreach (CommentToDisplay commentItem in AllComments)
                    {
                        bool removedFromResults = false;

                        // The author filter compares creator Ids, so it stays correct even if two
                        // authors share a display name.
                        if (SelectedUser != null && commentItem.CreatorID != SelectedUser.Id)
                        {
                            removedFromResults = true;
                        }

                        // The date check runs only when ToDate moved off MaxDate, and compares
                        // calendar days, not times. With ToDate on day 9, a comment made on day 10
                        // is hidden and one made late on day 9 stays.
                        if (!removedFromResults && MaxDate != ToDate)
                        {
                            if (ToDate.Date < DateTime.ParseExact(commentItem.Date, "yyyy-MM-dd HH:mm:ss", null).Date)
                            {
                                removedFromResults = true;
                            }
                        }

                        // The same day-level comparison for the lower bound: with FromDate on day
                        // 5, comments from day 4 are hidden and any time on day 5 is kept.
                        if (!removedFromResults && MinDate != FromDate)
                        {
                            if (FromDate.Date > DateTime.ParseExact(commentItem.Date, "yyyy-MM-dd HH:mm:ss", null).Date)
                            {
                                removedFromResults = true;
                            }
                        }

                        if (removedFromResults == false)
                        {
                            CommentsToDisplay.Add(commentItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> properties = await SendDataToAppCenter();
                    Crashes.TrackError(ex, properties);
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
            }
            await System.Threading.Tasks.Task.Delay(50);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Removes one balloon, resets the matching criterion to its neutral value, and rebuilds
        /// the list with the filters that remain.
        /// </summary>
        private async void PerformRemoveFromFilter(FilterBallon filter)
        {
            // Balloons are matched by Type, not by reference; if none matches, nothing is reset or
            // refreshed.
            FilterBallon item = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();
            if (item != null)
            {
                FiltersList.Remove(item);
                // Resetting FromDate to MinDate or ToDate to MaxDate disables that date check in
                // DisplayFilteredComments.
                switch (filter.Type)
                {
                    case "selectedUser":
                        SelectedUser = null;
                        break;
                    case "fromDate":
                        FromDate = MinDate;
                        break;
                    case "toDate":
                        ToDate = MaxDate;
                        break;
                }

                await DisplayFilteredComments();
            }
        }

        /// <summary>
        /// Resets every criterion to neutral; the list is rebuilt only if balloons existed, because
        /// criteria that were never applied did not affect it.
        /// </summary>
        private async void PerformRemoveAllFilters()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                // When all criteria are already neutral there is nothing to reset.
                if (SelectedUser != null || FromDate != MinDate || ToDate != MaxDate)
                {
                    SelectedUser = null;
                    FromDate = MinDate;
                    ToDate = MaxDate;

                    if (FiltersList.Count > 0)
                    {
                        FiltersList.Clear();
                        await DisplayFilteredComments();
                    }
                }
            }
        }

        /// <summary>
        /// Turns the current criteria into balloons and refreshes the list; it is blocked while
        /// busy or while FromDate is after ToDate.
        /// </summary>
        private async void PerformApplyFilter()
        {
            if (GetBusyStatus() != BusyStatus.Busy)
            {
                if (HasErrorDates == false)
                {
                    // Recorded before clearing, so that removing every criterion still triggers a
                    // rebuild that shows all comments again.
                    bool hadFilters = FiltersList.Count > 0;
                    FiltersList.Clear();

                    if (SelectedUser != null)
                    {
                        FiltersList.Add(new FilterBallon { Type = "selectedUser", ValueToDisplay = SelectedUser.Namel18N });
                    }

                    if (FromDate != MinDate)
                    {
                        FiltersList.Add(new FilterBallon { Type = "fromDate", ValueToDisplay = AppResources.FromDate + ": " + FromDate.ToShortDateString() });
                    }

                    if (ToDate != MaxDate)
                    {
                        FiltersList.Add(new FilterBallon { Type = "toDate", ValueToDisplay = AppResources.ToDate + ": " + ToDate.ToShortDateString() });
                    }

                    // When no filter is set now nor was before, the list is not rebuilt here, so
                    // it keeps whatever it showed before.
                    if (FiltersList.Count > 0 || hadFilters)
                    {
                        await DisplayFilteredComments();
                    }
                }
            }
        }
        #endregion

        #region Properties
        public string FormatDate { get; set; }

        /// <summary>
        /// DontHaveComments is always set to the inverse, so the view can bind either flag.
        /// </summary>
        public bool HaveComments
        {
            get { return _haveComments; }
            set
            {
                SetProperty(ref _haveComments, value);
                DontHaveComments = !value;
            }
        }

        public bool DontHaveComments
        {
            get { return _dontHaveComments; }
            set { SetProperty(ref _dontHaveComments, value); }
        }

        public ObservableCollection<CommentToDisplay> CommentsToDisplay
        {
            get { return _commentsToDisplay; }
            set { SetProperty(ref _commentsToDisplay, value); }
        }

        public CommentToDisplay CommentToEdit
        {
            get { return _commentToEdit; }
            set { SetProperty(ref _commentToEdit, value); }
        }

        public List<EnumeratedItem> UsersList
        {
            get { return _usersList; }
            set { SetProperty(ref _usersList, value); }
        }

        public EnumeratedItem SelectedUser
        {
            get { return _selectedUser; }
            set { SetProperty(ref _selectedUser, value); }
        }

        public bool HasErrorDates
        {
            get { return _hasErrorDates; }
            set { SetProperty(ref _hasErrorDates, value); }
        }

        /// <summary>
        /// Setting FromDate re-validates the range only when both dates are set; a FromDate later
        /// than ToDate sets HasErrorDates, which blocks ApplyFilter.
        /// </summary>
        public DateTime FromDate
        {
            get { return _fromDate; }
            set
            {
                SetProperty(ref _fromDate, value);

                // A default date means "not yet initialised"; this keeps the first assignment
                // during loading from raising a false error.
                if (value != default(DateTime) && ToDate != default(DateTime))
                {
                    if (DateTime.Compare(value, this.ToDate) > 0)
                    {
                        this.HasErrorDates = true;
                    }
                    else
                    {
                        this.HasErrorDates = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors FromDate's check from the other side: a ToDate earlier than FromDate sets the
        /// error flag, and any valid order clears it.
        /// </summary>
        public DateTime ToDate
        {
            get { return _toDate; }
            set
            {
                SetProperty(ref _toDate, value);

                if (value != default(DateTime) && FromDate != default(DateTime))
                {
                    if (DateTime.Compare(value, this.FromDate) < 0)
                    {
                        this.HasErrorDates = true;
                    }
                    else
                    {
                        this.HasErrorDates = false;
                    }
                }
            }
        }

        /// <summary>
        /// Computed once at load and not changed by later posts; used as the neutral value of
        /// FromDate.
        /// </summary>
        public DateTime MinDate
        {
            get { return _minDate; }
            set { SetProperty(ref _minDate, value); }
        }
        public DateTime MaxDate
        {
            get { return _maxDate; }
            set { SetProperty(ref _maxDate, value); }
        }

        public ObservableCollection<FilterBallon> FiltersList
        {
            get { return _filtersList; }
            set { SetProperty(ref _filtersList, value); }
        }

        Command removeAllFilters;
        /// <summary>
        /// Created on first access and then reused; RemoveFromFilter and LongPressCommand are
        /// instead built in the constructor because they take a parameter.
        /// </summary>
        public ICommand RemoveAllFilters => removeAllFilters ?? (removeAllFilters = new Command(PerformRemoveAllFilters));

        Command applyFilter;
        public ICommand ApplyFilter => applyFilter ?? (applyFilter = new Command(PerformApplyFilter));

        public Command<FilterBallon> RemoveFromFilter { get; }

        string _commentText;
        public string CommentText
        {
            get { return _commentText; }
            set { SetProperty(ref _commentText, value); }
        }

        bool _editMode;
        /// <summary>
        /// Turning edit mode off always discards the input text and the edit target, so one
        /// assignment closes editing fully.
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                SetProperty(ref _editMode, value);
                if (value == false)
                {
                    CommentText = string.Empty;
                    this.CommentToEdit = null;
                }
            }
        }

        Command closeEditMode;
        public ICommand CloseEditMode => closeEditMode ?? (closeEditMode = new Command(PerformCloseEditMode));

        Command sendButtonClicked;
        public ICommand SendButtonClicked => sendButtonClicked ?? (sendButtonClicked = new Command(PerformSendButtonClicked));

        public Command<CommentToDisplay> LongPressCommand { get; }

        /// <summary>
        /// Set to true only when comments were loaded; on a screen that started empty it stays
        /// false.
        /// </summary>
        public bool PermissionToOpenFilter;
        #endregion
    }
}
