/*
 * Shows an attendance management page whose view model is kept in a static field shared by every
 * instance of the page, so a newly built page replaces the one the previous page used. The
 * constructor binds that view model, subscribes to Firebase push notifications and asks the view
 * model to reload. When an attendance notification arrives, the handler stores its entity ID and
 * platform in static fields; the next OnAppearing reads them to upload pending pictures and jump
 * to today's day view, then clears them. Tap handlers check membership permissions before opening
 * coordinate, file or edit pages, and a nested class builds each attendance list item in code.
 */
using DevExpress.XamarinForms.Scheduler;
using DevExpress.XamarinForms.Scheduler.Internal;
using FFImageLoading;
using NORBEMEX.Classes;
using NORBEMEX.ControlManager;
using NORBEMEX.Models.HRM.Attendances;
using NORBEMEX.Models.HRM.Memberships;
using NORBEMEX.Models.Settings;
using NORBEMEX.Themes;
using NORBEMEX.ViewModels.HRM.Attendances;
using Microsoft.AppCenter.Crashes;
using Plugin.FirebasePushNotification;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.HRM.Attendances
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttendancesManager : ContentPage
	{
        // USED TO DETERMINE WHEN TO REFRESH THE VIEW
        private static uint attendanceID = 0;
        /// <summary>
        /// Platform reported by the last attendance notification; compared in upper case against
        /// "FINGER" in OnAppearing, and reset to empty after each use so an old value does not
        /// carry over.
        /// </summary>
        private static string platformSource = "";
        /// <summary>
        /// Static, so every page instance reads and writes the same view model; building a new page
        /// overwrites it.
        /// </summary>
        private static AttandancesManagerViewModel _vmIns;

        /// <summary>
        /// Binding setup has to finish before the reload call at the end, because ReloadMethod is
        /// read from the view model stored here.
        /// </summary>
        public AttendancesManager()
		{
			InitializeComponent ();
            Title = "Attendance management";

            // INIT BINDING CONTEXT
            _vmIns = (AttandancesManagerViewModel)BindingContext;
            // A null cast result means the XAML set no context, so the shared instance from
            // GetViewModelInstance is used and set as the binding context.
            if (_vmIns == null)
            {
                _vmIns = AttandancesManagerViewModel.GetViewModelInstance();
                BindingContext = _vmIns;
            }

            // ADD EVENT HANDLERS
            FirebasePushNotificationManager.NotificationReceived += NotificationReceivedHandler;
            // Clears any ID or platform left by an earlier page so the first OnAppearing does not
            // upload pictures for a stale attendance.
            attendanceID = 0;
            platformSource = "";

            // UPDATE VIEW
            _vmIns.ReloadMethod?.Invoke();

        }


        #region ==================================================== EVENTS ====================================================

        /// <summary>
        /// Runs the collection refresh alongside the picture upload, and the upload only when a
        /// notification has set a positive attendance ID whose platform is not "FINGER" in any
        /// letter case.
        /// </summary>
        protected override async void OnAppearing()
        {
            // With no view model there is nothing to refresh, so the page shows without any of the
            // steps below.
            if (_vmIns == null)
                return;
            
            // May swap the binding context to a not-allowed view model; the refresh below still
            // runs against the static view model.
            CheckPermission();

            // Started without awaiting so the update runs during the loading indicator and upload;
            // both branches await it before the method ends.
            Task<Dictionary<string, bool>> updateTask = AttandancesManagerViewModel.UpdateCollection();

            // NEW ATTENDANCE HAS BEEN CREATED OR AN OLD ONE HAS BEEN EDITED
            if (attendanceID > 0 && platformSource.ToUpper() != "FINGER")
            {
                // Example: a notification with OtherEntityID "57" and Platform "App" reaches this
                // branch and uploads pictures for 57; with Platform "Finger" it skips to the else
                // branch and only awaits the update.
                ControlManager.ControlsManager.ShowLoading();

                // The one-second wait comes before the upload starts, and the loading indicator
                // stays up through the upload and the collection update.
                await Task.Delay(TimeSpan.FromSeconds(1));
                await FotosToSendManagerPopUpPage.UploadAttendancePictures(attendanceID);
                await updateTask;
                ControlsManager.DismissLoading();

                // BACK TO AGENDA IF THE SEARCH ATTENDANCE VIEW IS NOT SHOWING
                if (await MainPage.CheckIfISPageExcludedIsCurrentDisplaying(new string[] { "SearchingAttendancePage" }))
                {
                    // Switching to the day view on today's date shows the affected attendance's
                    // day once the refresh has finished.
                    _vmIns.CurrentAgendaView = Enumerators.HRM.AttendanceViewType.DayView;
                    _vmIns.AgendaViewModel.SelectedDate = DateTime.Now.Date;
                }
            }
            else
                await updateTask;

            // Cleared on both paths so that returning to the page later does not upload the same
            // attendance again.
            attendanceID = 0;
            platformSource = "";
        }

        /// <summary>
        /// Only records which attendance changed; the upload and refresh are left to the next
        /// OnAppearing.
        /// </summary>
        void NotificationReceivedHandler(object source, FirebasePushNotificationDataEventArgs e)
        {
            // A null binding context means the page has no view model to refresh, so the
            // notification is ignored.
            if (BindingContext == null)
                return;

            // DON'T EXECUTE THE METHOD IF THE APP ISN'T IN FORGROUND (FIREBASE CAN ONLY RUN THIS WHEN THE APP IS RUNNING ON BACKGROUND, WHEN THE USER IS USING THE APP JAVA WILL RUN INSTEAD)
            if (e.Data.ContainsKey("AppStatus"))
                if (e.Data["AppStatus"].ToString() != "2")
                    return;

            // CHECK TAT IS AN ATTENDANCE NOTIFICATION
            try
            {
                // Throws if "NotificationType" is missing, and the catch below ignores that, so
                // such notifications change nothing.
                switch (e.Data["NotificationType"])
                {
                    case "2": // ATTENDANCE
                    case "101": // MASS ATTENDANCE
                        // A value that cannot be converted to an unsigned integer throws, and the
                        // catch then leaves attendanceID as it was.
                        attendanceID = Convert.ToUInt32(e.Data["OtherEntityID"]);

                        // Platform is optional; when absent, platformSource keeps whatever value
                        // it already had, empty after a reset.
                        if (e.Data.ContainsKey("Platform"))
                            platformSource = e.Data["Platform"].ToString();
                        break;
                    default:
                        return;
                }
            }
            catch { /* EXCEPTION WILL BE IGNORED */}
        }

        #endregion



        #region ==================================================== METHODS ====================================================

        /// <summary>
        /// Replacing the binding context leaves _vmIns untouched, so the static view model can
        /// still be reloaded later.
        /// </summary>
        void CheckPermission ()
        {
            // The page stays usable only while the current membership holds permission 9205.
            if (!MembershipsPermissionsModel.GetPermission(GblMethods.CurrentMembership.ID_Membership,9205))
                BindingContext = new TotalPermissionsNotAllowedViewModel();
        }

        /// <summary>
        /// Opens the coordinates popup for the selected attendance, using its coordinates, user
        /// name and date, and relies on AttendanceSelected being set when tapped.
        /// </summary>
        async void CoordSection_Tapped(object sender, EventArgs e)
        {
            // Access is granted if the membership holds permission 9206 or the selected item has
            // PermissionToCheck set to false, which skips the check for that item.
            if (MembershipsPermissionsModel.GetPermission(GblMethods.CurrentMembership.ID_Membership, 9206)
                || _vmIns.AttendanceSelected.PermissionToCheck == false)
            {
                // Passes values rather than the item, so the popup shows the coordinates, user
                // name and date read at tap time.
                var sourcePage = new AttendanceCoordinatesPage(_vmIns.AttendanceSelected.Coordinates,
                                                               _vmIns.AttendanceSelected.UserName,
                                                               _vmIns.AttendanceSelected.Date);

                await GblMethods.MopupPushAsync(sourcePage).ConfigureAwait(true);
            }
            else
                GblMethods.DisplayAlertPermissionNeeded(9206);
        }

        /// <summary>
        /// Requires permission 9207 unless the selected attendance has PermissionToCheck false,
        /// using the same bypass as the coordinate section.
        /// </summary>
        async void FileSection_Pushed(object sender, EventArgs e)
        {
            if (MembershipsPermissionsModel.GetPermission(GblMethods.CurrentMembership.ID_Membership, 9207)
                || _vmIns.AttendanceSelected.PermissionToCheck == false)
            {
                // Hands GetListAttendanceArchives to MainPage.VerifiedCertificate as a delegate,
                // so the attachment list is built when that method calls it and not when the tap
                // happens.
                await MainPage.VerifiedCertificate(this, GetListAttendanceArchives).ConfigureAwait(true);
            }
            else
                GblMethods.DisplayAlertPermissionNeeded(9207).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the edit page with the selected attendance under permission 9208, again skipped
        /// for items whose PermissionToCheck is false.
        /// </summary>
        async void BtnEditAttendance_Clicked(object sender, EventArgs e)
        {
            // Creating a new attendance in BtnCreateAttendance_Clicked uses this same permission
            // code.
            if (MembershipsPermissionsModel.GetPermission(GblMethods.CurrentMembership.ID_Membership, 9208)
                || _vmIns.AttendanceSelected.PermissionToCheck == false)
            {
                var page = new InsertEditAttendancePage(_vmIns.AttendanceSelected);

                await GblMethods.MopupPushAsync(page).ConfigureAwait(true);
            }
            else
                GblMethods.DisplayAlertPermissionNeeded(9208);
        }

        /// <summary>
        /// Has no permission check, and opens the page for the selected attendance with a second
        /// argument of true through OpenAsync rather than MopupPushAsync.
        /// </summary>
        async void BtnViewAttendance_Clicked(object sender, EventArgs e)
        {
            await new InsertEditAttendancePage(_vmIns.AttendanceSelected, true).OpenAsync();
        }

        /// <summary>
        /// With no selected item there is no PermissionToCheck to fall back on, so permission 9208
        /// alone decides.
        /// </summary>
        async void BtnCreateAttendance_Clicked(object sender, EventArgs e)
        {
            if (MembershipsPermissionsModel.GetPermission(GblMethods.CurrentMembership.ID_Membership, 9208))
            {
                var page = new InsertEditAttendancePage();

                await GblMethods.MopupPushAsync(page).ConfigureAwait(true);
            }
            else
                GblMethods.DisplayAlertPermissionNeeded(9208);
        }

        #endregion



        #region ==================================================== METHODS ====================================================

        /// <summary>
        /// Returns a new list holding the selected attendance's attachments, so the caller can
        /// change the list without altering the collection on the model.
        /// </summary>
        List<Attachment> GetListAttendanceArchives ()
        {
            return new List<Attachment>(_vmIns.AttendanceSelected.Attachments);
        }

        #endregion



        #region ==================================================== TEMPLATES ====================================================

        /// <summary>
        /// Builds in code the list item for one attendance: a selection checkbox column beside a
        /// card with a status row, type icon, dates, times, total hours and a separator.
        /// </summary>
        private sealed class AttendanceItemTemplate
        {
            /// <summary>
            /// Returns the root grid typed as object, the shape a DataTemplate factory expects;
            /// item elements bind to the attendance model and AncestorBinding reaches the page view
            /// model.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // ROOT: SELECTION CHECKBOX + ATTENDANCE CARD
                var rootGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // Negative side margins pull the checkbox closer to the card in the Auto-width
                // first column.
                var selectionLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(-5, 5, -8, 0)
                };
                // The checkbox column shows only while the page view model's LongPressActive is
                // true, and each checkbox is further hidden for items whose PermissionToCheck is
                // false.
                selectionLayout.SetBinding(VisualElement.IsVisibleProperty, AncestorBinding("LongPressActive"));

                var selectionCheckBox = new CheckBox();
                selectionCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
                selectionCheckBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("PermissionToCheck"));
                selectionLayout.Children.Add(selectionCheckBox);
                rootGrid.Children.Add(selectionLayout);

                // ATTENDANCE CARD
                var cardGrid = new Grid
                {
                    Padding = new Thickness(4),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(24) },
                        new RowDefinition { Height = new GridLength(24) },
                        new RowDefinition { Height = new GridLength(0.5) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(54) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The card takes the Star column so it fills the width left after the checkbox
                // column, which collapses when hidden.
                Grid.SetColumn(cardGrid, 1);
                TouchEffect.SetPressedOpacity(cardGrid, 0.5);
                // A long press runs the page view model's LongPressCommand, and TouchEffect dims
                // the card to half opacity while it is pressed.
                cardGrid.SetBinding(TouchEffect.LongPressCommandProperty, AncestorBinding("LongPressCommand"));

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The "." path passes the attendance item itself as the parameter of the view
                // model's AttendanceTapped command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, AncestorBinding("AttendanceTapped"));
                cardGrid.GestureRecognizers.Add(tapGesture);

                // STATUS
                var statusGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.End,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The status row spans all three card columns and is end-aligned, so the badge
                // sits at the right edge above the other rows.
                Grid.SetColumnSpan(statusGrid, 3);

                var manualImage = new Image
                {
                    Source = "ic_editPencilBlue.png",
                    HeightRequest = 15
                };
                manualImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRegisteredManually"));
                statusGrid.Children.Add(manualImage);

                var statusBadgeGrid = new Grid();
                Grid.SetColumn(statusBadgeGrid, 1);

                // A corner radius of 7 on a height of 15 rounds the ends into a pill shape behind
                // the status text.
                var statusBox = new BoxView
                {
                    HeightRequest = 15,
                    CornerRadius = new CornerRadius(7)
                };
                statusBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusColor"));
                statusBadgeGrid.Children.Add(statusBox);

                var statusLabel = new Label
                {
                    FontSize = 10,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Padding = new Thickness(20, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                statusLabel.SetBinding(Label.TextProperty, new Binding("StatusName"));
                // Text color comes from StatusColor through the app's ColorContrastConverter; if
                // that resource is missing the converter is null and the color is used unchanged.
                statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColor", converter: GetColorContrastConverter()));
                statusBadgeGrid.Children.Add(statusLabel);

                statusGrid.Children.Add(statusBadgeGrid);
                cardGrid.Children.Add(statusGrid);

                // TYPE ICON
                var typeIconGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 54,
                    WidthRequest = 54
                };
                // Spanning rows 1 and 2 (two 24-unit rows) keeps the 54-unit icon beside both the
                // type name and the check-in/out times.
                Grid.SetRowSpan(typeIconGrid, 2);
                Grid.SetRow(typeIconGrid, 1);
                Grid.SetColumn(typeIconGrid, 0);

                // A radius of 27, half of the 54-unit width and height, makes the type color
                // background a circle.
                var typeBox = new BoxView { CornerRadius = new CornerRadius(27) };
                typeBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("TypeColor"));
                typeIconGrid.Children.Add(typeBox);

                typeIconGrid.Children.Add(new Image
                {
                    Source = "hrm_attendance.png",
                    HeightRequest = 46,
                    WidthRequest = 46,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                });
                cardGrid.Children.Add(typeIconGrid);

                // TYPE NAME
                var typeNameLabel = new Label
                {
                    FontSize = 16,
                    TextColor = Color.DimGray,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                typeNameLabel.SetBinding(Label.TextProperty, new Binding("TypeName"));
                Grid.SetColumn(typeNameLabel, 1);
                Grid.SetRow(typeNameLabel, 1);
                cardGrid.Children.Add(typeNameLabel);

                // DATE AND LOCATION
                var dateGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.End,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                Grid.SetRow(dateGrid, 1);
                Grid.SetColumn(dateGrid, 2);

                var dateLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, -5, 0),
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.DimGray
                };
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date"));
                dateGrid.Children.Add(dateLabel);

                var locationImage = new Image
                {
                    Source = "ic_location.png",
                    HeightRequest = 18,
                    Margin = new Thickness(1.5, 0, -2.5, 0)
                };
                locationImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HaveLocation"));
                Grid.SetColumn(locationImage, 1);
                dateGrid.Children.Add(locationImage);
                cardGrid.Children.Add(dateGrid);

                // CHECK IN / CHECK OUT
                var timesGrid = new Grid
                {
                    ColumnSpacing = 1,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(22) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(7) },
                        new ColumnDefinition { Width = new GridLength(22) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // Check-in/out columns are 22 for the in icon, Auto for its time, a 7-unit gap, 22
                // for the out icon and Star for the out time.
                Grid.SetRow(timesGrid, 2);
                Grid.SetColumn(timesGrid, 1);

                var checkInImage = new Image { Source = "ic_attIn.png" };
                Grid.SetColumn(checkInImage, 0);
                timesGrid.Children.Add(checkInImage);

                var checkInLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 15
                };
                checkInLabel.SetBinding(Label.TextProperty, new Binding("TimeCheckIn"));
                Grid.SetColumn(checkInLabel, 1);
                timesGrid.Children.Add(checkInLabel);

                var checkOutImage = new Image { Source = "ic_attOut.png" };
                Grid.SetColumn(checkOutImage, 3);
                timesGrid.Children.Add(checkOutImage);

                var checkOutLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.DimGray,
                    FontSize = 15
                };
                checkOutLabel.SetBinding(Label.TextProperty, new Binding("TimeCheckOut"));
                Grid.SetColumn(checkOutLabel, 4);
                timesGrid.Children.Add(checkOutLabel);
                cardGrid.Children.Add(timesGrid);

                // TOTAL HOURS AND PLATFORM
                var totalGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(20) }
                    }
                };
                // Shares row 2 with the times but sits in the Auto third column, so it lines up
                // under the date and location.
                Grid.SetRow(totalGrid, 2);
                Grid.SetColumn(totalGrid, 2);

                var totalHoursLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#00509F")
                };
                totalHoursLabel.SetBinding(Label.TextProperty, new Binding("TotalHours"));
                totalGrid.Children.Add(totalHoursLabel);

                var platformImage = new Image
                {
                    HeightRequest = 20,
                    VerticalOptions = LayoutOptions.Center
                };
                platformImage.SetBinding(Image.SourceProperty, new Binding("PlatformReported_Source"));
                Grid.SetColumn(platformImage, 1);
                totalGrid.Children.Add(platformImage);
                cardGrid.Children.Add(totalGrid);

                // SEPARATOR
                var separator = new BoxView
                {
                    CornerRadius = new CornerRadius(10),
                    BackgroundColor = Color.LightGray,
                    Margin = new Thickness(-10, 0, -10, 0)
                };
                // The 0.5-unit last row holds the separator across all three columns, and the
                // negative margins stretch it 10 units past each side.
                Grid.SetRow(separator, 3);
                Grid.SetColumnSpan(separator, 3);
                cardGrid.Children.Add(separator);

                rootGrid.Children.Add(cardGrid);

                return rootGrid;
            }

            /// <summary>
            /// FindAncestorBindingContext walks up to the nearest element whose binding context is
            /// an AttandancesManagerViewModel, so controls whose own context is the attendance item
            /// can bind page-level state and commands.
            /// </summary>
            static Binding AncestorBinding(string path)
            {
                return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AttandancesManagerViewModel)));
            }

            /// <summary>
            /// Looks the converter up once per built item from application resources; the as cast
            /// also gives null if the resource is not an IValueConverter.
            /// </summary>
            static IValueConverter GetColorContrastConverter()
            {
                if (Application.Current != null
                    && Application.Current.Resources.TryGetValue("ColorContrastConverter", out object converter))
                    return converter as IValueConverter;

                // Null when there is no current application or no "ColorContrastConverter"
                // resource, in which case the binding applies no conversion.
                return null;
            }
        }

        #endregion
    }
}
