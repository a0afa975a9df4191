/*
 * Shows the comments attached to one purchase order in a popup and lets the user post a new one.
 * The constructor turns the supplied comment list into display rows and sets itself as the binding
 * context, so the page binds to CommentsToDisplay and CommentText. Sending posts the typed text
 * through the API service. Only after a successful response is the comment added locally to both
 * the raw list and the display collection. The two visibility panels are switched so exactly one
 * of "has comments" and "no comments" shows.
 */
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using GEOS.Models.SRM;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Rg.Plugins.Popup.Services;
using GEOS.Services;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GEOS.Resources;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace GEOS.Views.SRM
{
    public partial class PopUpCommentsSection : PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Service used by SendComment_Clicked to post the new comment.
        /// </summary>
        APIServices api;
        int IdPO;
        int UserId;
        /// <summary>
        /// Starts empty and is filled from secure storage on the first send, then reused for later
        /// sends and for the photo address.
        /// </summary>
        string UserCode;
        string Warehouse;
        /// <summary>
        /// Never null after the constructor: a null or empty input is replaced by a new list, so
        /// the Add in SendComment_Clicked always has a target.
        /// </summary>
        List<UserComments> POComments;
        ObservableCollection<CommentToDisplay> _commentsToDisplay;
        string _commentText;
        public PopUpCommentsSection(List<UserComments> comments, string warehouse, int idPO, int userID)
        {
            InitializeComponent();
            api = new APIServices();
            // Sizes the popup to three quarters of the main page height, for example 600 when the
            // page is 800 high.
            popup.HeightRequest = Application.Current.MainPage.Height * 0.75;
            CommentsToDisplay = new ObservableCollection<CommentToDisplay>();
            IdPO = idPO;
            UserId = userID;
            Warehouse = warehouse;
            POComments = comments;
            // Each comment needs a Creator with a LinkedEmployee, since the loop reads the name
            // and the employee code for the photo address.
            if (POComments != null && POComments.Count > 0)
            {
                Visible_HaveComments.IsVisible = true;
                Visible_NoComments.IsVisible = false;
                foreach (UserComments item in comments)
                {
                    // CreationTime must match "yyyy-MM-dd HH:mm" exactly. Any other shape makes
                    // ParseExact throw out of the constructor. Parsing uses the invariant culture;
                    // the short date/time text uses the current culture.
                    CommentsToDisplay.Add(new CommentToDisplay
                    {
                        CreatorName = item.Creator.FullName,
                        Comment = item.Contents,
                        DateToDisplay = DateTime.ParseExact(item.CreationTime, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture).ToShortDateString() + " " + DateTime.ParseExact(item.CreationTime, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture).ToShortTimeString(),
                        CreatorPhoto = new UriImageSource
                        {
                            Uri = new Uri("https://api.photos.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + item.Creator.LinkedEmployee.Code + ".png"),
                            CacheValidity = TimeSpan.FromHours(0.5),
                        }
                    }); ;
                }
            }
            else
            {
                POComments = new List<UserComments>();
                Visible_NoComments.IsVisible = true;
                Visible_HaveComments.IsVisible = false;
            }
            // Set last, after the collection and visibility are ready, so bindings to
            // CommentsToDisplay and CommentText resolve against this page.
            this.BindingContext = this;
        }
        #region Commands
        private void ClosePopUp(object sender, System.EventArgs e)
        {
            // The pop is started but not awaited; the handler returns at once.
            PopupNavigation.Instance.PopAsync(true);
        }
        async private void SendComment_Clicked(object sender, EventArgs e)
        {
            // Null or empty text does nothing: no loading dialog and no request.
            if (!string.IsNullOrEmpty(CommentText))
            {
                UserDialogs.Instance.ShowLoading(AppResources.Sending);
                await Task.Delay(100);
                // Includes seconds, unlike the stored comments. The same string is sent to the
                // server and later parsed with the matching format for display.
                string dateAndTime1 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                GenericResponse response = null;
                try
                {
                    if (string.IsNullOrEmpty(UserCode))
                    {
                        var token2 = await SecureStorage.GetAsync("UserCode");
                        UserCode = token2;
                    }
                    CommentBodyToPost body = new CommentBodyToPost
                    {
                        user_id = UserId,
                        datetime = dateAndTime1,
                        comment = CommentText
                    };
                    // Any exception here, including a failed secure storage read, leaves response
                    // null, so the finally block adds nothing locally.
                    response = await api.PostNewCommentInPO_SRM(IdPO, Warehouse, body);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    // The error is recorded and a connection error popup is shown instead of the
                    // comment.
                    PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                    await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
                }
                finally
                {
                    // Runs after both success and failure. The local lists change only when the
                    // server reports success.
                    if (response != null && response.success)
                    {
                        var token = await SecureStorage.GetAsync("NameUser");
                        string nameOfUser = token;
                        // UI changes are marshalled to the main thread because the surrounding
                        // code runs after awaits.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A count of zero means the "no comments" panel is showing, so it is
                            // swapped before the first comment is added.
                            if (POComments.Count == 0)
                            {
                                Visible_NoComments.IsVisible = false;
                                Visible_HaveComments.IsVisible = true;
                            }
                            POComments.Add(new UserComments
                            {
                                CreationTime = dateAndTime1,
                                Contents = CommentText,
                                Creator = new CommentCreator
                                {
                                    FullName = nameOfUser,
                                    LinkedEmployee = new CommentLinkedEmployee
                                    {
                                        Code = UserCode
                                    }
                                }
                            });
                            // Reads CommentText before it is cleared below, so the shown row keeps
                            // the sent text.
                            CommentsToDisplay.Add(new CommentToDisplay
                            {
                                CreatorName = nameOfUser,
                                Comment = CommentText,
                                DateToDisplay = DateTime.ParseExact(dateAndTime1, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToShortDateString() + " " + DateTime.ParseExact(dateAndTime1, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToShortTimeString(),
                                CreatorPhoto = new UriImageSource
                                {
                                    Uri = new Uri("https://api.photos.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + UserCode + ".png"),
                                    CacheValidity = TimeSpan.FromHours(0.5),
                                }
                            });
                            // Clearing the bound text empties the entry through the setter's
                            // change notification.
                            CommentText = string.Empty;
                        });
                    }
                    await Task.Delay(100);
                    // Hidden in every outcome, after a further 100 ms pause, so the loading dialog
                    // shown at the start never stays open.
                    UserDialogs.Instance.HideLoading();
                }
            }
            
        }
        #endregion
        #region PropertyChangedEventHandler
        public ObservableCollection<CommentToDisplay> CommentsToDisplay
        {
            get 
            { 
                return _commentsToDisplay;
            }
            set
            {
                _commentsToDisplay = value;
                // Raises the notification on every set, even when the same value is assigned.
                NotifyPropertyChanged(nameof(CommentsToDisplay));
            }
        }
        public string CommentText
        {
            get
            {
                return _commentText;
            }
            set
            {
                _commentText = value;
                NotifyPropertyChanged(nameof(CommentText));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass nameof explicitly, so the caller-name default is not used here.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
