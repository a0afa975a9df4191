/*
 * Runs a popup page for editing an expense report: it builds the row layout for expense lists,
 * lets the user set the report image from a filtered catalogue, the camera or the gallery,
 * attaches a document file, changes the payment type, and links the report to expense activities
 * found by reference. Most handlers read and write the shared DetailReport state (its _report,
 * Editable_ExpenseReport, TempExpenseReport and views) and persist through DataAccess. Payment and
 * scan-field changes end in SaveEvent, which writes the report and then leaves through
 * Exit_Action. Each payment change first reloads general settings into _IS_CDP_ON; when cost
 * distribution is on, it goes ahead only for a report in status 4 and then rebuilds the
 * distribution lines. Failures show a UserDialogs alert, and the constructor and activity linking
 * also report them to App Center with the serialized report as context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.Scheduler;
using NORBEMEX.Models;
using NORBEMEX.ViewModels;
using NORBEMEX.Views.HRM.Attendees;
using Plugin.Fingerprint.Abstractions;
using System.Threading.Tasks;
using System.Globalization;
using NORBEMEX.Views.HRM.Docs;
using DevExpress.XamarinForms.Editors;
using System.Net.Http;
using Newtonsoft.Json;
using NORBEMEX.Classes;
using FFImageLoading.Forms;
using System.IO;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;

namespace NORBEMEX.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport_PopUpToManageExpenses : PopupPage
    {
        #region Parameters
        // Docs
        public Byte[] _byte_SelectedFile { get; set; }
        string _save_name_retour = null;
        /// <summary>
        /// Set to true by TapGestureRecognizer_swipeTo2; from then on SwipeTo only closes the swipe
        /// view instead of focusing EntryName. Nothing in this file sets it back to false.
        /// </summary>
        bool ExpensesActivities = false;

        // CDP
        bool _IS_CDP_ON = false;
        /// <summary>
        /// ID list of selected Cost Centers
        /// </summary>
        IList<object> _CDP_Selected_List;
        /// <summary>
        /// List of Cost distributions allocations percentage that were already allocated
        /// </summary>
        IList<CostDistributionAllocation_ExpenseViewModel> _CDPAList;

        #endregion

        #region Init
        public EditReport_PopUpToManageExpenses()
        {
            // Sits outside the try, so a failure while loading the XAML is not caught by the
            // handler below and reaches the caller.
            InitializeComponent();

            try
            {
                // Both cost-distribution lists start empty, so later code can add to them without
                // checking for null.
                _CDP_Selected_List = new List<object>();
                _CDPAList = new List<CostDistributionAllocation_ExpenseViewModel>();

                #region Init ComboBox
                // Display and value paths both use Name, so the combo's selected value is the
                // image name string. selectionChanged_SampleAsync casts that value to string and
                // looks the image up by name.
                imagesOptions.DisplayMemberPath = nameof(imageNames.Name);
                imagesOptions.SelectedValuePath = nameof(imageNames.Name);
                // Offers only catalogue entries whose Show flag is true, sorted by Name. For
                // example, entries "Train" (shown), "Hotel" (shown) and "Taxi" (hidden) appear as
                // Hotel, Train.
                imagesOptions.ItemsSource = imageNamesService._imageNames.Where(v => v.Show == true).OrderBy(p => p.Name);
                #endregion
            }
            catch (Exception ex)
            {
                // The two subject parts are joined with ";re_" into the text attachment. The
                // report ID, the App Center headers and the report serialized to JSON go into the
                // "Information" property, one per line.
                string[] subject = { "XXX - Crash", $"Report_ID={DetailReport._report.ID}" };
                List<String> Attachments = new List<string> { GeneralFunc.GetAppCenterHeaders(), $"Report_ID={DetailReport._report.ID}", Newtonsoft.Json.JsonConvert.SerializeObject(DetailReport._report) };
                Crashes.TrackError(ex,
                new Dictionary<string, string>
                {
                        { "Subject",$@"Manage Expenses - EditReport_PopUpToManageExpenses {DetailReport._report.User_Name} (ID={DetailReport._report.User_AppId})" },
                        { "Information",  String.Join(Environment.NewLine, Attachments.ToArray()) },
                },
                ErrorAttachmentLog.AttachmentWithText("Entity version details", string.Join(";re_", subject)));

                // Once the error is reported, the user gets a generic alert and the page stays
                // open with whatever setup succeeded before the exception.
                UserDialogs.Instance.Alert(AppResources.error_oops, AppResources.error, AppResources.ok);
            }
        }
        #endregion

        #region Expense item layout
        /// <summary>
        /// Layout of an expense line of the report
        /// </summary>
        public static readonly DataTemplate ExpenseItemTemplate = new DataTemplate(CreateExpenseItemView);

        /// <summary>
        /// Builds one row for the static ExpenseItemTemplate, whose bindings resolve against an
        /// ExpenseListITEM. The grid has four columns: auto, auto, star and auto. The hidden ID
        /// label and the 5-wide colour bar share column 0, the 40x40 type image sits in column 1,
        /// and type, summary and attendees stack in the stretching column 2. Date, amount with
        /// attachment icon and currency symbol, and payment icon stack in column 3. The row is
        /// wrapped in a SwipeView with one right-side item.
        /// </summary>
        static View CreateExpenseItemView()
        {
            // A single converter instance serves both the colour bar and the swipe item
            // background.
            var colorConverter = new HtmlColorConverter();

            var idLabel = new Label { IsVisible = false };
            idLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.ID));

            var colorBar = new BoxView { WidthRequest = 5 };
            colorBar.SetBinding(BoxView.ColorProperty, nameof(ExpenseListITEM.HtmlColor), converter: colorConverter);

            var expenseImage = new Image { WidthRequest = 40, HeightRequest = 40, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center };
            expenseImage.SetBinding(Image.SourceProperty, nameof(ExpenseListITEM.ImageName));

            var typeLabel = new Label { FontSize = 12 };
            typeLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.TypeName));

            var summaryLabel = new Label { FontAttributes = FontAttributes.Bold };
            summaryLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.Summary));

            var attendeesLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The attendee count label and its container both hide when HaveAttendees is false.
            attendeesLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(ExpenseListITEM.HaveAttendees));

            var attendeesLabel = new Label { FontSize = 12 };
            attendeesLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.NumberAttendees));
            attendeesLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ExpenseListITEM.HaveAttendees));
            attendeesLayout.Children.Add(attendeesLabel);

            var dateLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.End };
            dateLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.Date));

            var attachImage = new Image { Source = "Attach.png", WidthRequest = 16, HeightRequest = 16 };
            attachImage.SetBinding(VisualElement.IsVisibleProperty, nameof(ExpenseListITEM.HaveAttach));

            var amountLabel = new Label { FontAttributes = FontAttributes.Bold };
            amountLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.Tot_Amount));

            var symbolLabel = new Label();
            symbolLabel.SetBinding(Label.TextProperty, nameof(ExpenseListITEM.Symbol));

            var paymentImage = new Image { WidthRequest = 24, HeightRequest = 24 };
            paymentImage.SetBinding(Image.SourceProperty, nameof(ExpenseListITEM.PaymentImage));

            var middleLayout = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            middleLayout.Children.Add(typeLabel);
            middleLayout.Children.Add(summaryLabel);
            middleLayout.Children.Add(attendeesLayout);

            var amountLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
            amountLayout.Children.Add(attachImage);
            amountLayout.Children.Add(amountLabel);
            amountLayout.Children.Add(symbolLabel);

            var rightLayout = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            rightLayout.Children.Add(dateLabel);
            rightLayout.Children.Add(amountLayout);
            rightLayout.Children.Add(paymentImage);

            var grid = new Grid
            {
                ColumnSpacing = 8,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };
            grid.Children.Add(idLabel, 0, 0);
            grid.Children.Add(colorBar, 0, 0);
            grid.Children.Add(expenseImage, 1, 0);
            grid.Children.Add(middleLayout, 2, 0);
            grid.Children.Add(rightLayout, 3, 0);

            var swipeItem = new SwipeItem();
            swipeItem.SetBinding(MenuItem.TextProperty, nameof(ExpenseListITEM.SwipeText));
            swipeItem.SetBinding(SwipeItem.BackgroundColorProperty, nameof(ExpenseListITEM.SwipeColor), converter: colorConverter);
            // Binding the path "." makes the command parameter the whole ExpenseListITEM of the
            // row rather than one of its properties.
            swipeItem.SetBinding(MenuItem.CommandParameterProperty, ".");

            var swipe = new Xamarin.Forms.SwipeView
            {
                RightItems = new SwipeItems { swipeItem },
                Content = grid,
            };
            return swipe;
        }

        /// <summary>
        /// Converts an html color string to a color
        /// </summary>
        sealed class HtmlColorConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A null value, an empty string or any non-string gives Transparent, so rows
                // without a colour draw no bar. A string such as "#FF0000" is parsed by
                // Color.FromHex.
                return value is string hex && !String.IsNullOrEmpty(hex) ? Color.FromHex(hex) : Color.Transparent;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Reverses Convert for Color values only; any other input gives null.
                return value is Color color ? color.ToHex() : null;
            }
        }
        #endregion

        //Close PopUp
        private void LostFocus_ColEntry(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        //Close PopUp
        private void ScrolltapGestureRecognizer2_Tapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        #region Reference to Expense Activity
        /// <summary>
        /// Search by reference
        /// </summary>
        void RefSearch()
        {
            // Non-empty text runs the filter and opens the result list at a fixed 400 height with
            // a close icon. Empty text collapses the list to 0 height, shows the search icon and
            // recolours the rows already loaded.
            if (!String.IsNullOrEmpty(RefSearchEntry.Text))
            {
                FilterByRef();
                RefExpenseActsVue.IsVisible = true;
                RefExpenseActsVue.HeightRequest = 400;
                NoTickLayout.IsVisible = false;
                RefImageExpenseActsVue.Source = "Close.png";
            }
            else
            {
                RefExpenseActsVue.IsVisible = false;
                RefExpenseActsVue.HeightRequest = 0;
                NoTickLayout.IsVisible = false;
                RefImageExpenseActsVue.Source = "Search.png";

                RefExpenseActsVue.BeginRefresh();

                // Needs ItemsSource to be non-null and to hold only ExpenseActivityItem values,
                // because foreach casts each element. Every row's colour code and colour name are
                // looked up from statusCache by its ActivityStatus text.
                foreach (ExpenseActivityItem itm in RefExpenseActsVue.ItemsSource)
                {
                    itm.ColorCode = statusCache.GetColorByName(itm.ActivityStatus);
                    itm.ColorName = statusCache.GetNameByName(itm.ActivityStatus);
                }

                RefExpenseActsVue.EndRefresh();
            }
        }

        /// <summary>
        /// Update Filter Expense Activity List
        /// </summary>
        async void FilterByRef()
        {
            try
            {
                RefExpenseActsVue.BeginRefresh();

                // A null or empty result from the reference lookup both lead to an empty list plus
                // the "no results" layout, so the list is never left bound to null.
                var res = DataAccess_ExpenseActivity.GetExpenseActitvityWithRef(RefSearchEntry.Text);

                if (res is null || res.Count == 0)
                {
                    NoTickLayout.IsVisible = true;
                    RefExpenseActsVue.ItemsSource = new List<ExpenseActivityItem>();
                }
                else
                {
                    NoTickLayout.IsVisible = false;
                    RefExpenseActsVue.ItemsSource = res;
                }
                RefExpenseActsVue.EndRefresh();
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.error_oops, AppResources.error, AppResources.ok);
                // EndRefresh is repeated here so that a failed lookup does not leave the list
                // stuck in its refreshing state.
                RefExpenseActsVue.EndRefresh();
            }
        }
        /// <summary>
        /// Update reference class
        /// </summary>
        void OnCurrentItemChanged()
        {
            if (RefExpenseActsVue.SelectedItem != null)
            {
                // Acts only when the selection is a list and the view is in multiple-selection
                // mode. A single selected object or single-selection mode does nothing.
                if (RefExpenseActsVue.SelectedItem is IList<Object> selectList)
                {
                    if (RefExpenseActsVue.SelectionMode == SelectionMode.Multiple)
                    {
                        try
                        {
                            #region find max value for item selected

                            // Cast throws if any selected element is not an ExpenseActivityItem.
                            // The exception goes to the catch below, so no later item is saved
                            // once one fails.
                            var list = selectList.Cast<ExpenseActivityItem>().ToList();
                            if (list is List<ExpenseActivityItem> realList)
                            {
                                if (realList.Count > 0)
                                {
                                    foreach (ExpenseActivityItem lst in realList)
                                    {
                                        // Each selected activity becomes its own placeholder
                                        // expense line: amount "0", empty symbol and attendee
                                        // count, no attachment or cost distribution, dated at the
                                        // current UTC date, and carrying the activity's name and
                                        // ID. For example, selecting two activities writes two
                                        // lines, each added and saved on its own.
                                        using (ExpenseListITEM model = new ExpenseListITEM()
                                        {
                                            HaveAttendees = false,
                                            NumberAttendees = "",
                                            Date = Utility.currentUTCDate,
                                            Tot_Amount = "0",
                                            Symbol = "",
                                            HaveAttach = false,
                                            HasCost_Distributions = false,
                                            EA_Name = lst.ActivityName,
                                            EA_ID = lst.ID
                                        })
                                        {
                                            DataAccess.AddOrUpdateExpenseReport(model);
                                            DataAccess.SaveExpenseReport();
                                        }
                                    }
                                }
                            }
                            #endregion

                            // Leaves the popup only once every selected activity has been written.
                            Exit_Action(sender: null, e: null);
                        }
                        catch (Exception ex)
                        {
                            string[] subject = { "XXX - Crash", $"Report_ID={DetailReport._report.ID}" };
                            List<String> Attachments = new List<string> { GeneralFunc.GetAppCenterHeaders(), $"Report_ID={DetailReport._report.ID}", Newtonsoft.Json.JsonConvert.SerializeObject(DetailReport._report) };
                            Crashes.TrackError(ex,
                            new Dictionary<string, string>
                            {
                                { "Subject",$@"TrackingExpenses Mob - EditReport_PopUpToManageExpenses {DetailReport._report.User_Name} (ID={DetailReport._report.User_AppId})" },
                                { "Information",  String.Join(Environment.NewLine, Attachments.ToArray()) },
                            },
                            ErrorAttachmentLog.AttachmentWithText("Entity version details", string.Join(";re_", subject)));

                            // The alert task is not awaited, so the handler returns while the
                            // alert is still showing.
                            UserDialogs.Instance.AlertAsync(AppResources.error_oops, AppResources.error, AppResources.ok);
                        }
                    }
                }
            }
        }

        #endregion

        #region Others

        #region PayementType
        /// <summary>
        /// Get paymen type name by id
        /// </summary>
        string GetPaymentTypeNameByExpenseId(int att_type)
        {
            // Maps the stored payment type code to display text. 0 gives "undefined", 1 company
            // expense, 2 cash-out, 3 credit card, and any other value, e.g. 7, gives an empty
            // string.
            if (att_type == 0) return AppResources.undefined;
            string _name = "";
            switch (att_type)
            {
                case 1:
                    _name = AppResources.companyExpense;
                    break;
                case 2:
                    _name = AppResources.cashOut;
                    break;
                case 3:
                    _name = AppResources.creditCard;
                    break;
            }
            return _name;
        }
        #endregion

        #region ImageName Combo 
        /// <summary>
        /// option de réglage d'image
        /// </summary>
        async void selectionChanged_SampleAsync(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var pickerSelectedOption = (string)e.Value;
                // An empty or null selected value leaves the image unchanged.
                if (String.IsNullOrEmpty(pickerSelectedOption) == false)
                {
                    // rechercher si l'image a changé
                    var check = DetailReport.CheckPhoto(DetailReport.Editable_ExpenseReport.ImageName, ExpenseImageFrame.Source);
                    // demander une confirmation que l'image n'a pas sauvegardée
                    if (!check)
                    {
                        var config = new PromptConfig()
                        {
                            Message = AppResources.confirmabortsave,
                        };

                        config.OkText = AppResources.ok;
                        config.CancelText = AppResources.cancel;

                        // The chosen catalogue image replaces the frame only if the user confirms.
                        // On cancel the current image stays.
                        Func<PromptResult, Task> func = async (result) =>
                        {
                            if (result.Ok)
                            {
                                var frame_source = imageNamesService.GetImageNameByName(pickerSelectedOption);
                                if (frame_source is imageNames image_name)
                                {
                                    ExpenseImageFrame.Source = image_name.Source;
                                }
                            }
                        };

                        config.RunWithCheckboxAsync(func);
                        // Returns straight away so the direct replacement below never runs while
                        // the confirmation is pending.
                        return;
                    }

                    // Reached only when CheckPhoto returns true. A name with no matching catalogue
                    // entry leaves the frame as it is.
                    var frame_sourc = imageNamesService.GetImageNameByName(pickerSelectedOption);
                    if (frame_sourc is imageNames image_name_)
                    {
                        ExpenseImageFrame.Source = image_name_.Source;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("selectionChanged_SampleAsync: " + ex.Message);
                await UserDialogs.Instance.AlertAsync(ex.Message, AppResources.error, AppResources.ok);
            }
        }
        #endregion

        #region Photo

        /// <summary>
        /// Open Dialog for Photo
        /// </summary>
        private void OpenCam_Tapped(object sender, EventArgs e)
        {
            ManageOpenCamTapped(sender, e);
        }
        void ManageOpenCamTapped(object sender, EventArgs e)
        {
            // The sheet title is the summary of the report being edited. "Delete" does not remove
            // any stored file; it only puts the placeholder "nophotowide.jpg" in the frame and
            // uses the destructive button style.
            var config = new ActionSheetConfig()
                .SetTitle($@"{DetailReport.Editable_ExpenseReport.Summary}")
                .SetUseBottomSheet(false)
                .Add(AppResources.camera, () => StartCameraAsync())
                .Add(AppResources.galery, () => StartGaleryAsync())
                .Add(AppResources.delete, () => ExpenseImageFrame.Source = "nophotowide.jpg", Enums.ActionSheetOption.DestroyStyle);
            UserDialogs.Instance.ActionSheet(config);
        }

        async void StartGaleryAsync()
        {
            try
            {
                var img_stream = await GeneralFunc.openGallery();
                // A null result, e.g. when the user cancels the picker, changes nothing.
                if (img_stream is Stream)
                {
                    // The source factory hands back the same stream instance each time it is
                    // called rather than opening a new one.
                    ExpenseImageFrame.Source = ImageSource.FromStream(() => img_stream);
                    // Setting the combo to "undefined" marks the image as a custom photo rather
                    // than a catalogue entry.
                    imagesOptions.SelectedItem = AppResources.undefined;
                }

            }
            catch (Exception ex)
            {

                // Gallery errors are only written to the console; the user sees no alert.
                Console.WriteLine("StartGaleryAsync: " + ex.Message);
            }

        }
        async void StartCameraAsync()
        {
            try
            {
                //take the picture
                ExpenseImageFrame.MinimumHeightRequest = DetailReport.DetailReportView.Height - 100;

                var img_stream = await GeneralFunc.openCamera();
                if (img_stream is Stream)
                {
                    ExpenseImageFrame.Source = ImageSource.FromStream(() => img_stream);
                    imagesOptions.SelectedItem = AppResources.undefined;
                }
            }
            catch (Exception ex)
            {
                // As with the gallery, camera failures reach only the console.
                Console.WriteLine("StartCameraAsync: " + ex.Message);
            }

        }
        #endregion

        #region Documents
        /// <summary>
        /// Change colors and tap for docs
        /// </summary>
        async void LoadFileExpenseReport(object sender, EventArgs e)
        {
            try
            {
                // Runs before the picker opens, so the expense list is disabled and the report's
                // name, date and symbol are copied even if the user then cancels.
                Tap_LoadFileExpenseReport();

                string filter;
                filter = ".jpg;.jpeg;.png;.bmp;.pdf;.doc;.docx;.xls;.xlsx";
                // The same extension filter string is later passed to InsertUserDoc together with
                // the file bytes.
                var sfd = await DAUserDocSFD.OpenFileAsync(filter);

                if (sfd != null)
                {
                    byte[] content_ = await DAUserDocSFD.ReadFileAsync(sfd);
                    var insert = new InsertUserDoc(filter, content_);
                    var ewp = new UserDoc(insert);
                    // The document is tied to the current report ID and the current user's app ID
                    // before it is saved.
                    ewp.Expense_Report_ID = DetailReport._report.ID;
                    ewp.User_ID = DataAccess.CurrentUser.User_AppId;

                    bool success = await DataAccess.SaveUserDoc(ewp, true);
                    if (!success)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.docerroradd, AppResources.error);
                    }
                    else
                    {
                        // On success the documents list is reloaded for the same report. In this
                        // method the expense list is enabled again only on the cancel path.
                        DetailReport.LoadFileExpenseReport(DetailReport._report.ID);
                    }
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    DetailReport.EwpListView.IsEnabled = true;
                }


            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.error_oops, AppResources.error, AppResources.ok);
            }
        }

        /// <summary>
        /// prepare properties 
        /// </summary>
        void Tap_LoadFileExpenseReport()
        {
            // Disables the expense list while a document is being chosen and stored.
            DetailReport.EwpListView.IsEnabled = false;

            // populate binding property
            DetailReport.Editable_ExpenseReport.ExpenseReport_Name = DetailReport.Editable_ExpenseReport.Summary;
            // Editable_ExpenseReport holds its date as a string, so it is parsed before filling
            // the binding date.
            DetailReport.Editable_ExpenseReport.ExpenseReport_Date = Functions.GetDateFromString(DetailReport.Editable_ExpenseReport.Date);
            DetailReport.Editable_ExpenseReport.ExpenseReport_Symbol = DetailReport.Editable_ExpenseReport.Symbol;
        }
        #endregion

        #region Payement image 
        /// <summary>
        /// Changer le mode d'achat
        /// </summary>
        async void ChangePayMode(object sender, EventArgs e)
        {
            await ChangePayModeAsync(sender, e);
        }

        private async Task ChangePayModeAsync(object sender, EventArgs e)
        {
            try
            {
                // The permission check, the connection check and the cost-distribution status rule
                // each end the change silently or with an alert before any menu is shown.
                if (!Utility.CkeckPermissionAccess("Expenses", 2))
                {
                    return;
                }
                if (Utility.CheckUserConnexion(sender) == false)
                {
                    return;
                }

                // Check if Cost Distribution is activated
                DataAccess.GetSettingGeneral();
                // Settings are reloaded on every call, so a change to the cost-distribution flag
                // takes effect on the next tap.
                _IS_CDP_ON = DataAccess.Object_Settings_General.Flag_IsCostDistributionActivated && DataAccess.Object_Settings_General.CheckCostDistribution("EXPENSE");

                // With cost distribution on, only a report whose Status is 4 may change payment
                // mode. The alert names the status label from statusCache.WaitApprove.
                if(_IS_CDP_ON && DetailReport._report.Status != 4)
                {
                    await UserDialogs.Instance.AlertAsync($@"Pour changer le mode de paiement, le report doit être au statut ""{statusCache.WaitApprove.LabelDisplay}""!", AppResources.system, AppResources.ok);
                    return;
                }


                int TypeSelected = -1;
                var pktype_cash = AppResources.cashOut;
                var pktype_credit = AppResources.creditCard;
                var pktype_company = AppResources.companyExpense;

                IList<string> buttons = new List<string>
                                    {
                                    pktype_credit,
                                    pktype_cash,
                                    pktype_company
                                    };


                // The menu offers credit card, cash-out and company expense, in that order. Cancel
                // returns the cancel text, which matches none of the branches below.
                var result = await UserDialogs.Instance.ActionSheetAsync("", AppResources.cancel, "", null, buttons.ToArray());

                if (result == AppResources.cashOut)
                {
                    TypeSelected = (int)payType.Cash;
                    DetailReport.ExpensePaymentImage.Source
                              = ImageSource.FromResource("Calrevel.image.paymentTypeCash.png");
                }
                else if (result == AppResources.creditCard)
                {
                    TypeSelected = (int)payType.Credit;
                    DetailReport.ExpensePaymentImage.Source
                          = ImageSource.FromResource("Calrevel.image.paymentTypeCreditCard.png");
                }
                else if (result == AppResources.companyExpense)
                {
                    TypeSelected = (int)payType.Company;
                    DetailReport.ExpensePaymentImage.Source
                         = ImageSource.FromResource("Calrevel.image.paymentTypeCompanyExpense.png");
                }
                else
                {
                    // Cancel or an unrecognised result keeps the current payment type, so the
                    // assignment after the branches writes back the same value and leaves the icon
                    // unchanged.
                    TypeSelected = DetailReport.Editable_ExpenseReport.Payment_Type;
                }


                DetailReport.Editable_ExpenseReport.Payment_Type = TypeSelected;
                // Refreshes the label through GetPaymentTypeNameByExpenseId. For example, choosing
                // cash-out stores payType.Cash and shows the cash-out text if that enum value is
                // 2.
                DetailReport.ExpensePaymentText.Text = GetPaymentTypeNameByExpenseId(Convert.ToInt32(DetailReport.Editable_ExpenseReport.Payment_Type));

                // Compares with the copy in TempExpenseReport, so choosing the same type again, or
                // cancelling, skips the list lock and the cost-distribution rebuild.
                if (DetailReport.Editable_ExpenseReport.Payment_Type != DetailReport.TempExpenseReport.Payment_Type)
                {
                    DetailReport.EwpListView.IsEnabled = false;


                    // Setting CDP (in BD, scan)
                    if (_IS_CDP_ON)
                    {
                        // Rebuilds the cost-distribution payment lines from the allocations in
                        // DetailReport.CDA_IDs_ToDelete without changing the distribution total.
                        DetailReport.UpdateCostDistributionPayementListFromCDA(DetailReport.CDA_IDs_ToDelete, ModifyCDTotal_AfterScan: false);
                    }
                }


                await UserDialogs.Instance.HideLoadingAsync();
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.error_oops, AppResources.error, AppResources.ok);
            }
        }

        /// <summary>
        /// Change colors and tap for payementimage
        /// </summary>
        async void PayementImage_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (Utility.CheckUserConnexion(sender) == false)
                {
                    return;
                }

                // Check if Cost Distribution is activatedf
                DataAccess.GetSettingGeneral();
                _IS_CDP_ON = DataAccess.Object_Settings_General.Flag_IsCostDistributionActivated && DataAccess.Object_Settings_General.CheckCostDistribution("EXPENSE");


                // Applies the same settings reload and status-4 rule as ChangePayModeAsync before
                // any prompt appears, so a blocked change saves nothing.
                if (_IS_CDP_ON && DetailReport._report.Status != 4)
                {
                    await UserDialogs.Instance.AlertAsync($@"Pour changer le mode de paiement, le report doit être au statut ""{statusCache.WaitApprove.LabelDisplay}""!", AppResources.system, AppResources.ok);
                    return;
                }

                var check = DetailReport.CheckPhoto(DetailReport.Editable_ExpenseReport.ImageName, ExpenseImageFrame.Source);

                var config = new PromptConfig()
                {
                    Message = AppResources.confirmabortsave,
                };

                config.OkText = AppResources.ok;
                config.CancelText = AppResources.cancel;

                // On confirmation the image choice is reset to "undefined", the payment change
                // runs, and the report is marked changed and saved, which also leaves the popup.
                Func<PromptResult, Task> func = async (result) =>
                {
                    if (result.Ok)
                    {
                        imagesOptions.SelectedItem = AppResources.undefined;
                        await ChangePayModeAsync(sender, null);

                        DetailReport.EditableValuesChanged = true;
                        SaveEvent();
                    }
                };

                if (check)
                {
                    // The prompt is started but not awaited, so this handler returns before the
                    // user answers.
                    config.RunWithCheckboxAsync(func);
                }
                else
                {
                    // Logs a tracked error to App Center, then changes the payment mode and saves
                    // without asking for confirmation.
                    Crashes.TrackError(new Exception("Code went where it shouldn't"));

                    await ChangePayModeAsync(sender, null);
                    DetailReport.EditableValuesChanged = true;
                    SaveEvent();
                }


            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.error_oops, AppResources.error, AppResources.ok);
            }
        }
        #endregion

        #endregion

        #region SWIGTO
        /// <summary>
        /// swip to enter details
        /// </summary>
        void TapGestureRecognizer_swipeTo1(object sender, EventArgs e)
        {
            // Focusing the name entry brings the user to the details part of the form.
            EntryName.Focus();
        }
        /// <summary>
        /// swith to enter expenses activity
        /// </summary>
        void TapGestureRecognizer_swipeTo2(object sender, EventArgs e)
        {
            EntryName.Unfocus();
            ExpensesActivities = true;

        }
        #endregion
        #region Save and Exit 
        /// <summary>
        /// Enregister
        /// </summary>
        public void SaveEvent()
        {
            // Does anything only while SavingReport is 0. Both outcomes leave through Exit_Action.
            if (SavingReport == 0)
            {


                // On a successful write, the summary and image name are read back from the stored
                // report so that DetailReport._report shows what was saved.
                if (DetailReport.UpdateDBWithNewExpenseReport(DetailReport._report.ID))
                {
                    var currentExpenseReport = DataAccess.GetExpenseReportById(DetailReport._report.ID);
                    DetailReport._report.Summary = currentExpenseReport.Summary;
                    DetailReport._report.ImageName = currentExpenseReport.ImageName;

                    Exit_Action(sender: null, e: null);
                }
                else
                {
                    // On failure the flag is reset to 0, so a later save can run again.
                    SavingReport = 0;
                    Exit_Action(sender: null, e: null);
                }

            }
        }

        /// <summary>
        /// exit without modification
        /// </summary>
        private void ManageTappedExit(object sender, EventArgs e)
        {
            Exit_Action(sender, e);
        }
        #endregion

        private void FocusedScan(object sender, FocusEventArgs e)
        {
            // The scroll is started without being awaited, and the save check is queued on the
            // main thread.
            ScrollViewer.ScrollToAsync(FullLayoutScan, ScrollToPosition.Start,true);
            Device.BeginInvokeOnMainThread(() =>
            {
                // Saves only when the field for the current payment type has text: the last four
                // digits for a credit card, or the bank transaction for cash. Company expense and
                // unset types never save from here.
                if (DetailReport.Editable_ExpenseReport.Payment_Type == (int)payType.Credit)
                {
                    if (!String.IsNullOrEmpty(DetailReport.EntryLast4Digit.Text))
                    {
                        DetailReport.EditableValuesChanged = true;
                        SaveEvent();
                    }

                }
                else if (DetailReport.Editable_ExpenseReport.Payment_Type == (int)payType.Cash)
                {
                    if (!String.IsNullOrEmpty(DetailReport.EntryBankTransaction.Text))
                    {
                        DetailReport.EditableValuesChanged = true;
                        SaveEvent();

                    }
                }
            });
        }

        /// <summary>
        /// Close keyboard after pressing grenn arrow
        /// </summary>
        private void Scan_HideKeyBoard(object sender, EventArgs e)
        {
            // For GeneralFunc.Screen values below 3 the view only scrolls back to the scan layout.
            // Otherwise focus moves to ImgScanForKeyboard1 and the keyboard of the entry for the
            // current payment type is hidden.
            if (NORBEMEX.Classes.GeneralFunc.Screen < 3)
            {
                ScrollViewer.ScrollToAsync(FullLayoutScan, ScrollToPosition.Start, true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ImgScanForKeyboard1.Focus();
                    if (DetailReport.Editable_ExpenseReport.Payment_Type == (int)payType.Credit)
                    {
                        DetailReport.EntryLast4Digit.HideKeyboard();
                    }
                    else if (DetailReport.Editable_ExpenseReport.Payment_Type == (int)payType.Cash)
                    {
                        DetailReport.EntryBankTransaction.HideKeyboard();
                    }
                });

            }
        }

        /// <summary>
        /// Mouvement vers la gauche
        /// </summary>
        async void SwipeTo(object sender, EventArgs e)
        {
            // Users without level 2 access to "Expenses" get no response to the swipe.
            if (!Utility.CkeckPermissionAccess("Expenses", 2))
            {
                return;
            }
            // Before TapGestureRecognizer_swipeTo2 has run, a swipe closes the swipe view and
            // moves focus to EntryName; afterwards it only closes the swipe view.
            if (ExpensesActivities == false)
            {
                 SwipeView.Close();
                EntryName.Focus();
            }
            else
            {
                SwipeView.Close();
            }


        }


        #region CDP

        /// <summary>
        /// Add CDA stuffs here to display for website version.
        /// </summary>
        IList<ExpenseListITEM> CheckIfAddCDA(IList<CostDistributionPayement> CDPList, IList<ExpenseListITEM> ReportListToAdapt)
        {
            // The result comes entirely from the AddCDAsToReport extension applied to the given
            // list with the cost-distribution payments. This method adds no logic of its own.
            return ReportListToAdapt
                .AddCDAsToReport(CDPList);
        }
        #endregion
    }
}
