/*
 * Runs the page where a user builds a leave request. The constructor creates the view model,
 * starts two background loads without waiting for them, and sets up both pickers. onPickerChanged
 * takes property changes from the pickers, time pickers and date pickers. It copies each selection
 * into the view model and shows or hides form sections by leave type and category. Day_Clicked and
 * Hours_Clicked set DurationIsDay and TimeDurationByHours, which onSaveButtenClicked checks in a
 * fixed order before running the view model's SaveButton. Many steps wait half a second between
 * changing controls and setting view model flags.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using NORBEMEX.ViewModels.HRM.Leaves;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORBEMEX.Resources;
using DevExpress.XamarinForms.Editors;
using NORBEMEX.Models;
using static NORBEMEX.Views.PopUp.YesNoPopup;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using System.Net.Http;
using NORBEMEX.Models.HR;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORBEMEX.Models.HRM;
using NORBEMEX.Views.HRM.Shifts;

namespace NORBEMEX.Views.HRM.Leaves
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLeave : ContentPage
    {
        #region global variables

        /// <summary>
        /// The one view model for the page, also used as its BindingContext. Every handler below
        /// reads and writes its state rather than keeping its own.
        /// </summary>
        AddLeaveViewModel _vm;

        /// <summary>
        /// Height in pixels kept for the category reason area. continueFun lowers it by 40 on each
        /// call that hides the reason area and nothing here raises it again, so later loops may run
        /// fewer times or not at all.
        /// </summary>
        double categorySpace = 80;

        #endregion

        #region controller

        public AddLeave()
        {
            InitializeComponent();
            // Admins get a view model built with _tr and have CheckBoxChecked preset to true.
            // Everyone else gets the parameterless constructor.
            if (App.isAdmin == true)
            {
                _vm = new AddLeaveViewModel(_tr);
                _vm.CheckBoxChecked = true;
            }
            else
            {

                _vm = new AddLeaveViewModel();
            }
            // Both loads run on thread-pool tasks that are never awaited, so the constructor
            // returns before they finish. Handlers that read their results, such as optionsList,
            // can run before the loads complete.
            Task.Run(async () => await _vm.PickerItemSource(Constants.LeaveTypeApiUrlFormat));
            Task.Run(async () => await _vm.GetOptionsList());

            // The binding context is set after the loads have started, so bindings attach to the
            // same instance the loads fill.
            BindingContext = _vm;


            #region Leave Type

            // Items are cleared first so the fixed list below is the only content. The template
            // then draws each entry as a 30-pixel swatch beside its translated name.
            picker_leaveType.Items.Clear();
            DataTemplate itemTemplate_leaveType = new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = 33 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Image img = new Image();
                img.BackgroundColor = Color.White;
                img.WidthRequest = 30;
                img.HeightRequest = 30;
                CornerRadiusEffect.SetCornerRadius(img, 5);
                img.VerticalOptions = LayoutOptions.Center;
                img.HorizontalOptions = LayoutOptions.Center;
                img.SetBinding(Image.BackgroundColorProperty, "ImagePath");
                Grid.SetColumn(img, 0);
                grid.Children.Add(img);

                Label lab = new Label();
                lab.VerticalTextAlignment = TextAlignment.Center;
                lab.SetBinding(Label.TextProperty, "Namel18N");
                lab.HorizontalTextAlignment = TextAlignment.Start;
                lab.TextColor = (Color)App.Current.Resources["TextBoxsColor"];
                lab.FontSize = (double)App.Current.Resources["dropDownItemFontSize"];
                Grid.SetColumn(lab, 1);
                grid.Children.Add(lab);

                return grid;
            });
            picker_leaveType.ItemTemplate = itemTemplate_leaveType;
            // Adding order fixes SelectedIndex: Excuse 0, Have 1, Birthday 2, Maternity 3, Leaves
            // 4, and Official Days 5 when present. The selection handler tells types apart by
            // translated name, not by index.
            picker_leaveType.Items.Add(new EnumeratedItem()
            {
                ImagePath = "Resource/Images/HR_Leaves/ExcuseFileBlueCircle.png",
                Namel18N = _tr["Excuse"],
            });
            picker_leaveType.Items.Add(new EnumeratedItem()
            {
                ImagePath = "Resource/Images/HR_LeavesMenu/HaveBlueCirlce.png",
                Namel18N = _tr["Have"],
            });
            picker_leaveType.Items.Add(new EnumeratedItem()
            {
                ImagePath = "Resource/Images/HR_LeavesMenu/BirhdayBlueCircle.png",
                Namel18N = _tr["Birthday"],
            });

            picker_leaveType.Items.Add(new EnumeratedItem()
            {
                ImagePath = "Resource/Images/HR_LeavesMenu/MaternityBlueCircle.png",
                Namel18N = _tr["Maternity"],
            });
            picker_leaveType.Items.Add(new EnumeratedItem()
            {
                ImagePath = "Resource/Images/HR_LeavesMenu/LeavesLightBlueCircle.png",
                Namel18N = _tr["Leaves"],
            });

            // The sixth entry is added only when App._geolocationAccess is true, so the list has
            // five or six items.
            if (App._geolocationAccess == true)
            {
                picker_leaveType.Items.Add(new EnumeratedItem()
                {
                    ImagePath = "Resource/Images/HR_LeavesMenu/OfficialDayBlueCircle.png",
                    Namel18N = _tr["Official Days"],
                });
            }
            // The display binding uses the same Namel18N text the template shows.
            picker_leaveType.ItemDisplayBinding = Binding.Create<EnumeratedItem>(x => x.Namel18N);

            #endregion


            #region Category
            // The category picker is cleared here and is not given items in this constructor. Each
            // entry's template is a single centred label bound to Name.
            picker_category.Items.Clear();
            DataTemplate itemTemplate_category = new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = 35 });

                Label lab = new Label();
                lab.VerticalTextAlignment = TextAlignment.Center;
                lab.SetBinding(Label.TextProperty, "Name");
                lab.HorizontalTextAlignment = TextAlignment.Center;
                lab.TextColor = (Color)App.Current.Resources["TextBoxsColor"];
                lab.FontSize = (double)App.Current.Resources["dropDownItemFontSize"];
                grid.Children.Add(lab);

                return grid;
            });
            picker_category.ItemTemplate = itemTemplate_category;


            picker_category.ItemDisplayBinding = Binding.Create<ShiftClass>(x => x.Name);

            #endregion

        }


        #endregion

        #region Click event

        /// <summary>
        /// Waits half a second after the birthday picker fires, then copies the date that picker
        /// shows at that moment.
        /// </summary>
        async void onPickerBirhDayChanged(object sender, System.EventArgs e)
        {
            await Task.Delay(500);
            _vm.BirhDaySelectedDate = start_birhDay.Date;
        }
        /// <summary>
        /// Same delayed copy for the maternity start date.
        /// </summary>
        async void onPickerMaternityChanged(object sender, System.EventArgs e)
        {
            await Task.Delay(500);
            _vm.MaternitySelectedDate = start_Maternity.Date;
        }
        async void onPickerEndMaternityChanged(object sender, System.EventArgs e)
        {
            await Task.Delay(500);
            // The count includes both ends. A start on day 1 and an end on day 10 of the same
            // month gives a 9-day difference, plus 1, for 10 days.
            _vm.TimeDiffMaternity = (end_Maternity.Date - start_Maternity.Date).TotalDays + 1;
        }
        /// <summary>
        /// One handler serves several controls. It branches first on the changed property name,
        /// then on which control sent it.
        /// </summary>
        async void onPickerChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                if (sender == picker_leaveType)
                {
                    // LeaveTypeShrotCut keeps the translated display name, so the later branches
                    // compare it against _tr values.
                    _vm.LeaveTypeShrotCut = (picker_leaveType.SelectedItem as EnumeratedItem)?.Namel18N;

                    // Changing the type resets times, delegation, dates and category, so values
                    // chosen for the previous type are not carried into the new one.
                    _vm.TimeStart = TimeSpan.Zero;
                    _vm.TimeEnd = TimeSpan.Zero;
                    _vm.delegationSelectedItem = null;
                    _vm.BirhDaySelectedDate = CurrentDate;
                    _vm.MaternitySelectedDate = CurrentDate;
                    start_Maternity.Date = CurrentDate;
                    _vm.CategorySelectedItem = null;

                    // LeaveType is read here but not set in this handler. Its IsSingleDay has
                    // three outcomes handled below: true, false and neither.
                    if (_vm.LeaveType != null)
                    {
                        if (_vm.LeaveType.IsSingleDay == true)
                        {
                            End_Date.IsVisible = false;
                            gr_category.Height = 0;
                            picker_category.IsVisible = false;

                            // With categorySpace 80, an empty optionsList gives two calls (0 < 80
                            // and 40 < 80), one option gives one call, and two or more give none.
                            // continueFun awaits before subtracting, so categorySpace does not
                            // change while this loop runs.
                            for (int i = 0; (categorySpace - (_vm.optionsList.Count * 40)) > (i * 40); i++)
                            {
                                continueFun(i, false);
                            }

                            CategoryReasonBox.IsVisible = false;
                            await Task.Delay(500);
                            // IsSingleDay is written only after the controls have changed and half
                            // a second has passed.
                            _vm.IsSingleDay = true;
                        }
                        else if (_vm.LeaveType.IsSingleDay == false)
                        {
                            End_Date.IsVisible = true;
                            picker_category.IsVisible = true;
                            await Task.Delay(500);
                            _vm.IsSingleDay = false;
                        }
                        else
                        {
                            // When IsSingleDay is neither true nor false, the category and end
                            // date are hidden and _vm.IsSingleDay is left unchanged.
                            gr_category.Height = 0;
                            picker_category.IsVisible = false;
                            CategoryReasonBox.IsVisible = false;
                            End_Date.IsVisible = false;
                        }

                        // Only the translated "Have" type switches the form to a time range.
                        // Every other type except birthday and maternity shows the date fields.
                        if (_vm.LeaveTypeShrotCut == _tr["Have"])
                        {
                            DateLabel.IsVisible = false;
                            DateFrame.IsVisible = false;
                            TimeFrom.IsVisible = true;
                            TimeTo.IsVisible = true;
                        }
                        else if (_vm.LeaveTypeShrotCut == "BirthDay")
                        {
                            DateLabel.IsVisible = false;
                            DateFrame.IsVisible = false;
                            TimeFrom.IsVisible = false;
                            TimeTo.IsVisible = false;
                            TimeDurationFrame.IsVisible = false;
                        }
                        else if (_vm.LeaveTypeShrotCut == _tr["Maternity"])
                        {
                            DateLabel.IsVisible = false;
                            DateFrame.IsVisible = false;
                            TimeFrom.IsVisible = false;
                            TimeTo.IsVisible = false;
                            TimeDurationFrame.IsVisible = false;
                            CategoryReasonBox.IsVisible = false;
                            LeaveTypeReason.IsVisible = false;
                            delegationLayout.IsVisible = false;
                        }
                        else
                        {
                            CategoryReasonBox.IsVisible = false;
                            DateLabel.IsVisible = true;
                            DateFrame.IsVisible = true;
                            TimeFrom.IsVisible = false;
                            TimeTo.IsVisible = false;
                        }
                        // IsReady becomes true only on this path, where a leave type object
                        // exists.
                        await Task.Delay(500);
                        _vm.IsReady = true;
                    }
                    else
                    {
                        // Without a LeaveType, the default day-based layout is restored and
                        // IsReady is cleared so the form is not marked ready.
                        TimeDurationFrame.IsVisible = true;
                        CategoryReasonBox.IsVisible = false;
                        DateLabel.IsVisible = true;
                        DateFrame.IsVisible = true;
                        TimeFrom.IsVisible = false;
                        TimeTo.IsVisible = false;
                        _vm.IsReady = false;
                    }
                }

                else if (sender == picker_category)
                {
                    // A category choice copies five fields from the selected OptionsViewModel into
                    // the view model before the branches below read CategorySelectedItem.
                    _vm.CategorySelectedItem = (picker_category.SelectedItem as OptionsViewModel).CodeOption;
                    _vm.CategoryLabel = (picker_category.SelectedItem as OptionsViewModel).LabelOption;
                    _vm.CategoryName = (picker_category.SelectedItem as OptionsViewModel).LabelOption2;
                    _vm.CategoryRef = (picker_category.SelectedItem as OptionsViewModel).RefOption;
                    _vm.PublicHoliday = (picker_category.SelectedItem as OptionsViewModel).NumSampleHoliday;

                    // Three outcomes follow. "LEAVE_CATEG_A" hides the category and end date and
                    // sets IsReady. "LEAVE_CATEG_C" shows the reason box and end date and sets
                    // IsReady. Any other code hides them and clears IsReady.
                    if (_vm.CategorySelectedItem == "LEAVE_CATEG_A")
                    {
                        await Task.Delay(500);
                        gr_category.Height = 0;
                        picker_category.IsVisible = false;

                        for (int i = 0; (categorySpace - (_vm.optionsList.Count * 40)) > (i * 40); i++)
                        {
                            continueFun(i, false);
                        }
                        CategoryReasonBox.IsVisible = false;
                        await Task.Delay(500);
                        _vm.IsReady = true;
                        End_Date.IsVisible = false;
                    }
                    else if (_vm.CategorySelectedItem == "LEAVE_CATEG_C")
                    {
                        await Task.Delay(500);
                        // The area is given the current categorySpace, which earlier hiding calls
                        // may have lowered. After two such calls from 80 it is 0. With show true,
                        // continueFun returns at once, so the loop below changes nothing.
                        gr_category.Height = categorySpace;
                        for (int i = 0; (categorySpace - (_vm.optionsList.Count * 40)) > (i * 40); i++)
                        {
                            continueFun(i, true);
                        }
                        CategoryReasonBox.IsVisible = true;
                        await Task.Delay(500);
                        _vm.IsReady = true;
                        End_Date.IsVisible = true;
                    }
                    else
                    {
                        await Task.Delay(500);
                        gr_category.Height = 0;
                        picker_category.IsVisible = false;

                        for (int i = 0; (categorySpace - (_vm.optionsList.Count * 40)) > (i * 40); i++)
                        {
                            continueFun(i, false);
                        }

                        await Task.Delay(500);
                        CategoryReasonBox.IsVisible = false;
                        _vm.IsReady = false;
                        End_Date.IsVisible = false;
                    }
                }
            }
            else if (e.PropertyName == "Time")
            {
                // Only a non-null start time is handled. The start is placed on CurrentDate so its
                // time of day can be compared with each shift.
                if (sender == TimeStart && TimeStart.Time != null)
                {
                    _vm.TimeStart = (TimeStart.Time == null) ? TimeSpan.Zero : (TimeSpan)TimeStart.Time;

                    DateTime fd = CurrentDate.Date + TimeStart.Time.Value;


                    // For every shift that contains the start, the end time's minimum becomes
                    // start plus one minute. The end is reset when it is empty, earlier than that,
                    // or past the shift end. With shift 08:00–16:00 and start 09:30, the minimum
                    // is 09:31 and an end of 17:00 becomes 09:31. When several shifts match, the
                    // last one wins.
                    foreach (ShiftDetails shift in _vm.shiftUserList)
                    {
                        if (fd.TimeOfDay >= shift.ShiftStart.TimeOfDay && fd.TimeOfDay <= shift.ShiftEnd.TimeOfDay)
                        {
                            TimeEnd.MinimumTime = fd.TimeOfDay.Add(new TimeSpan(0, 1, 0));
                            if (TimeEnd.Time == null || TimeEnd.Time < fd.TimeOfDay.Add(new TimeSpan(0, 1, 0)) || TimeEnd.Time > shift.ShiftEnd.TimeOfDay)
                            {
                                TimeEnd.Time = fd.TimeOfDay.Add(new TimeSpan(0, 1, 0));
                            }
                        }
                    }
                }
                else if (sender == TimeEnd && TimeEnd.Time != null)
                {
                    // Only a non-null end time is copied, so clearing the picker leaves the
                    // previous _vm.TimeEnd in place.
                    _vm.TimeEnd = (TimeEnd.Time == null) ? TimeSpan.Zero : (TimeSpan)TimeEnd.Time;
                }

            }
            else if (e.PropertyName == "Date")
            {
                // MinEndDate follows whichever of On_date or From_Date changed most recently.
                if (sender == On_date)
                {
                    _vm.MinEndDate = On_date.Date;
                }
                else if (sender == From_Date)
                {
                    _vm.MinEndDate = From_Date.Date;
                }
            }
        }




        /// <summary>
        /// Selects a whole-day duration. It first computes hours when a valid time range exists,
        /// then for types other than "Have" overwrites that with -1. It always ends with the date
        /// fields shown and DurationIsDay true.
        /// </summary>
        async void Day_Clicked(object sender, EventArgs e)
        {

            if ((TimeEnd.Time != null || TimeEnd.Time != null) && _vm.TimeStart > TimeSpan.Zero && _vm.TimeEnd > _vm.TimeStart)
            {
                // Minutes become hours truncated to two decimals. For 09:00 to 10:20: 80 / 60 =
                // 1.3333, times 100 = 133.33, truncated to 133, divided by 100 = 1.33.
                _vm.TimeDurationByHours = ((float)Math.Truncate((_vm.TimeEnd.TotalMinutes - _vm.TimeStart.TotalMinutes) / 60.0f * 100) / 100);

            }
            else
            {
                TimeDurationFrame.IsVisible = true;
            }
            await Task.Delay(500);
            // For any type other than "Have", a day-based request stores -1 as its duration,
            // meaning there are no hours to count.
            if (_vm.LeaveTypeShrotCut != _tr["Have"])
            {
                TimeDurationFrame.IsVisible = false;
                _vm.TimeDurationByHours = -1;
            }
            await Task.Delay(500);
            DateLabel.IsVisible = true;
            DateFrame.IsVisible = true;
            _vm.DurationIsDay = true;

        }


        /// <summary>
        /// Selects an hourly duration and ends with the date fields hidden and DurationIsDay false.
        /// The save check later depends on that false value.
        /// </summary>
        async void Hours_Clicked(object sender, EventArgs e)
        {
            // Any earlier error label is hidden before the duration is recomputed.
            LabelError.IsVisible = false;

            // Here the duration is computed for any valid range. For example,
            // 14:00 to 14:45 gives 0.75. Otherwise the previous TimeDurationByHours is kept.
            if ((TimeEnd.Time != null || TimeEnd.Time != null) && _vm.TimeStart > TimeSpan.Zero && _vm.TimeEnd > _vm.TimeStart)
            {
                _vm.TimeDurationByHours = ((float)Math.Truncate((_vm.TimeEnd.TotalMinutes - _vm.TimeStart.TotalMinutes) / 60.0f * 100) / 100);

            }
            else
            {
                TimeDurationFrame.IsVisible = true;
            }
            await Task.Delay(500);
            // A -1 duration, or a type other than "Have", hides the time inputs and keeps -1.
            // The save checks below reject that when DurationIsDay is false.
            if (_vm.LeaveTypeShrotCut != _tr["Have"] || _vm.TimeDurationByHours == -1)
            {
                TimeFrom.IsVisible = false;
                TimeTo.IsVisible = false;
                TimeDurationFrame.IsVisible = false;
                _vm.TimeDurationByHours = -1;
            }
            DateLabel.IsVisible = false;
            DateFrame.IsVisible = false;
            _vm.DurationIsDay = false;
        }

        /// <summary>
        /// Each check runs only if the ones before it passed. The first failing check shows an
        /// alert and returns, so reordering them changes which message the user sees.
        /// </summary>
        async void onSaveButtenClicked(object sender, EventArgs e)
        {
            // The checks run only for leave types that are not UserSelectable. For the others this
            // handler neither validates nor saves. A null LeaveType also runs the checks, so the
            // missing leave type is reported.
            if (_vm.LeaveType == null || !_vm.LeaveType.UserSelectable)
            {

                // SelectedIndex -1 means no leave type was picked.
                if (picker_leaveType.SelectedIndex == -1)
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "please add leave type", "OK");
                    return;
                }
                else if (_vm.DurationIsDay == null)
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "please add hours or day", "OK");
                    return;
                }
                else if (_vm.DurationIsDay != null && _vm.DurationIsDay == false && _vm.TimeDurationByHours == -1)
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "Duuration is not valid", "OK");
                    return;
                }
                else if (_vm.DurationIsDay != null && _vm.DurationIsDay == false && (_vm.TimeStart == null || _vm.TimeEnd == null || (_vm.TimeStart >= _vm.TimeEnd)))
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "Time is not valid", "OK");
                    return;
                }
                else if (_vm.IsSingleDay == false && On_date.Date == default && (From_Date.Date == default || (To_Date.Date == default)))
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "Add dates", "OK");
                    return;
                }
                else if (_vm.IsSingleDay == false && On_date.Date != default && (From_Date.Date != default) && (To_Date.Date != default))
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "Please select one date only", "OK");
                    return;
                }
                else if (_vm.IsSingleDay == false && (On_date.Date != default) && (To_Date.Date < From_Date.Date))
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "Date is not valid", "OK");
                    return;
                }
                else if (picker_category.IsVisible == true && string.IsNullOrEmpty(_vm.CategorySelectedItem))
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "please add category", "OK");
                    return;
                }
                else if (CategoryReasonBox.IsVisible == true && _vm.CategorySelectedItem == "LEAVE_CATEG_C" && (CategoryReason.Text == null || CategoryReason.Text == ""))
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "please add reason", "OK");
                    return;
                }
                else if (_vm.CategorySelectedItem == "LEAVE_CATEG_C" && (End_Date.Date == default))
                {
                    await Application.Current.MainPage.DisplayAlert(_tr["Alert"], "please add expected return date", "OK");
                    return;
                }
                else
                {
                    // Reached only when every check passed. The save command runs with a null
                    // parameter and is awaited.
                    await _vm.SaveButton.ExecuteAsync(null);
                }
            }
        }

        private async void SaveButtonClicked(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// The i argument is not read. A call that hides the reason area waits half a second, then
        /// takes 40 from both the reason box height and categorySpace; one that shows it keeps them.
        /// </summary>
        async void continueFun(int i, bool show)
        {
            // Showing keeps heights as they are. Only hiding calls go on to shrink them.
            if (show)
                return;
            // Because of this delay, the subtraction happens after the caller's loop has ended.
            // The loop bound therefore uses the categorySpace from before any of these calls.
            await Task.Delay(500);
            CategoryReasonBox.HeightRequest -= 40;
            categorySpace -= 40;
        }

        #endregion



        #region  preview video or image

        /// <summary>
        /// Opens the attachment preview. Each click adds a new Image to CameraPreview_Background,
        /// and Background_Clicked hides the panels without removing those images.
        /// </summary>
        async void CameraButton_Clicked(object sender, EventArgs e)
        {
            CameraPreview_Background.IsVisible = true;
            CameraPreview.IsVisible = true;
            CameraPreview_Background.Margin = new Thickness(0);
            if (_vm.ImageByte == null)
            {
                // With no bytes, the preview loads from ImagePath. The Uri constructor throws for
                // a null or relative string.
                var url = _vm.ImagePath;
                var mediaElement = new Image
                {
                    Source = ImageSource.FromUri(new Uri(url)),
                    Margin = 0
                };
                CameraPreview_Background.Children.Add(mediaElement);
            }
            else
            {
                // With bytes present, the preview reads from a new MemoryStream over ImageByte
                // each time the image source opens its stream.
                var mediaElement = new Image
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(_vm.ImageByte)),
                    Margin = 0
                };
                CameraPreview_Background.Children.Add(mediaElement);
            }

        }


        /// <summary>
        /// Hides both preview layers. The images already added stay in CameraPreview_Background.
        /// </summary>
        void Background_Clicked(object sender, EventArgs e)
        {
            CameraPreview_Background.IsVisible = false;
            CameraPreview.IsVisible = false;
        }
        #endregion







    }
}
