/*
 * Builds the leave-editing page entirely in code, with a title, a delete toolbar item, a form and
 * a Save button, and binds every control by path to properties of the page's BindingContext. Each
 * binding comes from a property getter that creates a new Binding on every read, so several
 * controls can share a path without sharing an instance. The page's own controls resolve their
 * paths against the inherited BindingContext. Each attachment row instead gets its own item as
 * context and reaches back to the EditLeaveViewModel through a relative source for commands and
 * the edit flag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.ViewModels.HRM.Leaves;

namespace GEOS.Views.HRM.Leaves
{
public partial class EditLeave : ContentPage
{
	/// <summary>
	/// Builds the page in code: the impersonation banner, then the form (hidden until IsReady),
	/// then the Save button, all bound to properties of the page's BindingContext.
	/// </summary>
	private void InitializeComponent()
	{
		SetBinding(TitleProperty, TranslateBinding("EditLeave"));
		Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IconOverride = Device.RuntimePlatform == Device.iOS ? (ImageSource)"ic_arrow_back_ios" : null });

        var deleteItem = new ToolbarItem { IconImageSource = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_deleteBasket.png") };
        deleteItem.SetBinding(MenuItem.CommandProperty, DeleteButtonBinding);
        ToolbarItems.Add(deleteItem);

        #region Content

        var impersonateUser = new Label // Impersonate
        {
            TextColor = Color.White,
            FontSize = 14
        };
        impersonateUser.SetBinding(Label.TextProperty, ImpersonateUserBinding);

        var impersonateFrame = new Frame // Impersonate
        {
            BackgroundColor = Color.FromHex("#00509F"),
            HeightRequest = -10,
            Margin = new Thickness(-1.5, 0, -1.5, -10),
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = -15,
                Children =
                {
                    new Label
                    {
                        TextColor = Color.White,
                        Text = "Impersonate:",
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold
                    },
                    impersonateUser
                }
            }
        };
        impersonateFrame.SetBinding(IsVisibleProperty, BindingContextIsImpersonate);

        // SingleAllDay
        var allDayLabel = new Label
        {
            TextColor = PrimaryColor,
            FontSize = FontBoxes,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(5, 7, 0, 0)
        };
        allDayLabel.SetBinding(Label.TextProperty, TranslateBinding("AllDayEvent"));
        Grid.SetColumn(allDayLabel, 0);

        var allDaySwitch = new Switch
        {
            Margin = new Thickness(0, 10, 0, 0)
        };
        allDaySwitch.SetBinding(Switch.IsToggledProperty, BindingIsAllDayEvent);
        Grid.SetColumn(allDaySwitch, 1);
        Tips = allDaySwitch;

        var yesNoLabel = new Label
        {
            FontSize = FontBoxes,
            TextColor = PrimaryColor,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 8, 0, 0)
        };
        yesNoLabel.SetBinding(Label.TextProperty, GenderYesNoBinding);
        Grid.SetColumn(yesNoLabel, 2);

        var singleAllDay = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto }
            },
            Margin = new Thickness(0, -5, 15, 0),
            Children = { allDayLabel, allDaySwitch, yesNoLabel }
        };
        Grid.SetColumn(singleAllDay, 0);

        // HourStack
        var dateInEdit = new DateEdit { IsErrorIconVisible = false };
        Grid.SetColumn(dateInEdit, 0);
        dateInEdit.SetBinding(DateEdit.DateProperty, BindingDateIn);
        dateInEdit.SetBinding(DateEdit.LabelTextProperty, LabelIn);
        dateInEdit.SetBinding(DateEdit.DisplayFormatProperty, FormatDateBinding);
        dateInEdit.SetBinding(DateEdit.HasErrorProperty, BindingErrorDates);

        var hourInEdit = new TimeEdit { TimeFormatMode = TimeFormatMode.HourFormat24 }; // HourIn
        Grid.SetColumn(hourInEdit, 1);
        hourInEdit.SetBinding(TimeEdit.TimeProperty, HourInBinding);
        hourInEdit.SetBinding(TimeEdit.LabelTextProperty, LabelHour);

        var dateOutEdit = new DateEdit { IsErrorIconVisible = false };
        Grid.SetColumn(dateOutEdit, 0);
        dateOutEdit.SetBinding(DateEdit.DateProperty, BindingDateOut);
        dateOutEdit.SetBinding(DateEdit.LabelTextProperty, LabelOut);
        dateOutEdit.SetBinding(DateEdit.DisplayFormatProperty, FormatDateBinding);
        dateOutEdit.SetBinding(DateEdit.HasErrorProperty, BindingErrorDates);

        var hourOutEdit = new TimeEdit { TimeFormatMode = TimeFormatMode.HourFormat24 }; // HourOut
        Grid.SetColumn(hourOutEdit, 1);
        hourOutEdit.SetBinding(TimeEdit.TimeProperty, HourOutBinding);
        hourOutEdit.SetBinding(TimeEdit.LabelTextProperty, LabelHour);

        var hourStack = new StackLayout
        {
            Children =
            {
                new Grid { Children = { dateInEdit, hourInEdit } },
                new Grid { Children = { dateOutEdit, hourOutEdit } }
            }
        };
        hourStack.SetBinding(IsVisibleProperty, HourVisibleBinding);

        // AllDayEvent
        var allDayDateInEdit = new DateEdit { IsErrorIconVisible = false };
        Grid.SetColumn(allDayDateInEdit, 0);
        allDayDateInEdit.SetBinding(DateEdit.DateProperty, BindingDateIn);
        allDayDateInEdit.SetBinding(DateEdit.LabelTextProperty, LabelIn);
        allDayDateInEdit.SetBinding(DateEdit.DisplayFormatProperty, FormatDateBinding);
        allDayDateInEdit.SetBinding(DateEdit.HasErrorProperty, BindingErrorDates);

        var allDayDateOutEdit = new DateEdit { IsErrorIconVisible = false };
        Grid.SetColumn(allDayDateOutEdit, 1);
        allDayDateOutEdit.SetBinding(DateEdit.DateProperty, BindingDateOut);
        allDayDateOutEdit.SetBinding(DateEdit.LabelTextProperty, LabelOut);
        allDayDateOutEdit.SetBinding(DateEdit.DisplayFormatProperty, FormatDateBinding);
        allDayDateOutEdit.SetBinding(DateEdit.HasErrorProperty, BindingErrorDates);

        var allDayStack = new StackLayout
        {
            Children =
            {
                new Grid { Children = { allDayDateInEdit, allDayDateOutEdit } }
            }
        };
        allDayStack.SetBinding(IsVisibleProperty, BindingIsAllDayEvent);

        var leaveTypeBox = new ComboBoxEdit // LeaveType
        {
            DisplayMember = "Namel18N",
            ApplyItemTemplateToSelectedItem = true,
            IsFilterEnabled = true,
            FilterMode = FilterMode.StartsWith,
            ItemTemplate = new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    TextColor = PrimaryColor,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Namel18N");
                return new StackLayout
                {
                    Padding = new Thickness(0),
                    Children = { nameLabel }
                };
            })
        };
        leaveTypeBox.SetBinding(ComboBoxEdit.ItemsSourceProperty, ListLeaveTypesBinding);
        leaveTypeBox.SetBinding(ComboBoxEdit.LabelTextProperty, TranslateBinding("Type"));
        leaveTypeBox.SetBinding(ComboBoxEdit.SelectedItemProperty, LeaveTypeSelectedBinding);

        var shiftBox = new ComboBoxEdit // Shift
        {
            DisplayMember = "Name",
            DisabledIconColor = Color.Transparent,
            DisabledBorderColor = PrimaryColor,
            DisabledLabelColor = PrimaryColor,
            DisabledTextColor = TextBoxsColor,
            DisabledBorderThickness = 1.5,
            ItemTemplate = new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    TextColor = TextBoxsColor,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                return new StackLayout
                {
                    Children = { nameLabel }
                };
            })
        };
        shiftBox.SetBinding(ComboBoxEdit.ItemsSourceProperty, BindingContextShiftList);
        shiftBox.SetBinding(ComboBoxEdit.LabelTextProperty, TranslateBinding("Shift"));
        shiftBox.SetBinding(ComboBoxEdit.SelectedItemProperty, ShiftSelectedBinding);
        shiftBox.SetBinding(ComboBoxEdit.HasErrorProperty, ShiftErrorBinding);
        shiftBox.SetBinding(IsEnabledProperty, ShiftBoxDropDownEnableBinding);

        var remarksEdit = new MultilineEdit // Remarks
        {
            BoxHeight = 75d
        };
        remarksEdit.SetBinding(MultilineEdit.TextProperty, BindingRemarks);
        remarksEdit.SetBinding(MultilineEdit.LabelTextProperty, TranslateBinding("Remarks"));

        var separator = new Label
        {
            Background = new SolidColorBrush(PrimaryColor),
            ScaleY = 0.11,
            Scale = 1,
            Margin = new Thickness(0, -16, 0, 0)
        };
        Grid.SetRow(separator, 1);

        var labelAttach = new Grid // LabelAttach
        {
            Padding = new Thickness(0, 10, 0, 0),
            Children = { separator }
        };

        // StackAdd
        var attachmentsLabel = new Label
        {
            TextColor = PrimaryColor,
            FontSize = FontBoxes,
            VerticalTextAlignment = TextAlignment.Center
        };
        attachmentsLabel.SetBinding(Label.TextProperty, TranslateBinding("Attachments"));

        var addButton = new Button // Add
        {
            WidthRequest = 30,
            HeightRequest = 30,
            ImageSource = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_add"),
            Padding = new Thickness(5)
        };
        if (Device.RuntimePlatform == Device.iOS)
            addButton.CornerRadius = 15;
        else if (Device.RuntimePlatform == Device.Android)
            addButton.CornerRadius = 50;
        addButton.SetBinding(Button.CommandProperty, ButtonBinding);

        var stackAdd = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 10,
            Children = { attachmentsLabel, addButton }
        };

        var attachmentsStack = new StackLayout();
        attachmentsStack.SetBinding(BindableLayout.ItemsSourceProperty, ListBinding);
        BindableLayout.SetItemTemplate(attachmentsStack, new DataTemplate(() =>
        {
            var nameLabel = new Label
            {
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameLabel.SetBinding(Label.TextProperty, NameXBinding);
            nameLabel.SetBinding(Label.FontAttributesProperty, NameItalicBinding);

            var viewButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(5),
                WidthRequest = 35,
                HeightRequest = 35
            };
            viewButton.SetBinding(ImageButton.SourceProperty, ImageButtonX);
            viewButton.SetBinding(ImageButton.CommandProperty, AttachmentViewCommandBinding);
            viewButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            viewButton.SetBinding(IsEnabledProperty, IsNotEditBinding);
            viewButton.SetBinding(IsVisibleProperty, AttachmentFileBinding);

            var removeButton = new Button
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = 28,
                HeightRequest = 28
            };
            removeButton.SetBinding(IsEnabledProperty, IsNotEditBinding);
            removeButton.SetBinding(Button.CommandProperty, RemoveCommandBinding);
            removeButton.SetBinding(Button.CommandParameterProperty, ".");

            var dateLabel = new Label { FontSize = 14 };
            dateLabel.SetBinding(Label.TextProperty, DateAttachmentsBinding);
            dateLabel.SetBinding(Label.FontAttributesProperty, NameItalicBinding);

            var timeLabel = new Label { FontSize = 14 };
            timeLabel.SetBinding(Label.TextProperty, TimeAttachmentsBinding);
            timeLabel.SetBinding(Label.FontAttributesProperty, NameItalicBinding);

            return new StackLayout
            {
                Margin = new Thickness(0, 2, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 20,
                        Children =
                        {
                            nameLabel,
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children = { viewButton }
                            },
                            removeButton
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 10,
                        Children = { dateLabel, timeLabel }
                    }
                }
            };
        }));

        var stackPage = new StackLayout // StackPage
        {
            Padding = new Thickness(10),
            Children =
            {
                singleAllDay,
                hourStack,
                allDayStack,
                leaveTypeBox,
                shiftBox,
                remarksEdit,
                labelAttach,
                stackAdd,
                attachmentsStack
            }
        };
        stackPage.SetBinding(IsVisibleProperty, IsReadyBinding);

        var saveButton = new Button
        {
            ImageSource = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_action_save2"),
            VerticalOptions = LayoutOptions.EndAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };
        if (Device.RuntimePlatform == Device.Android)
            saveButton.Margin = new Thickness(0, 0, 0, 10);
        saveButton.SetBinding(Button.TextProperty, TranslateBinding("Save"));
        saveButton.SetBinding(IsVisibleProperty, IsReadyBinding);
        saveButton.SetBinding(Button.CommandProperty, SaveButtonBinding);

        Content = new StackLayout() // Page
		{
            Children =
            {
                impersonateFrame,
                stackPage,
                saveButton
            }
		};
        #endregion
    }

    /// <summary>
    /// InitializeComponent calls this once per target, and so do LabelIn, LabelOut and LabelHour. A
    /// label text shared by two editors therefore still gets two separate bindings.
    /// </summary>
    private static BindingBase TranslateBinding(string text)
    {
        // Wraps TranslateExtension so a resource key can be bound in code; ProvideValue gets null
        // because no XAML service provider exists here.
        return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
    }

    /// <summary>
    /// Read from the application resources on every access; throws if the "Primary" key is absent
    /// or not a Color.
    /// </summary>
    private static Color PrimaryColor
    {
        get
        {
            // The value is read while InitializeComponent builds the controls. Color is a struct,
            // so each control keeps the color it got then, and later resource changes do not reach
            // it.
            return (Color)Application.Current.Resources["Primary"];
        }
    }

    /// <summary>
    /// Same lookup rule as PrimaryColor, for the "TextBoxsColor" key.
    /// </summary>
    private static Color TextBoxsColor
    {
        get
        {
            return (Color)Application.Current.Resources["TextBoxsColor"];
        }
    }

    /// <summary>
    /// The "fontBoxes" resource must be boxed as a double, otherwise the cast throws.
    /// </summary>
    private static double FontBoxes
    {
        get
        {
            // The cast unboxes, so the stored value must be exactly a double. For example, a
            // resource boxed as the integer 16 makes this throw InvalidCastException. The value
            // sizes the all-day label, the yes/no label and the attachments label.
            return (double)Application.Current.Resources["fontBoxes"];
        }
    }

    /// <summary>
    /// Each property returns a new Binding, because one Binding instance cannot be applied to more
    /// than one target.
    /// </summary>
    private Binding DeleteButtonBinding
    {
        get
        {
            // With no Source set, the path resolves against the toolbar item's BindingContext; the
            // result is used as the delete item's command.
            var binding = new Binding();
            binding.Path = "DeleteButton";
            return binding;
        }
    }

    private Binding ImpersonateUserBinding
    {
        get
        {
            var binding = new Binding();
            // Holds the text shown after the bold "Impersonate:" caption. The whole banner is
            // shown or hidden by IsImpersonate.
            binding.Path = "ImpersonateUser";
            return binding;
        }
    }

    private Binding FormatDateBinding
    {
        get
        {
            var binding = new Binding();
            // This is the DisplayFormat of all four date editors, so one value formats the timed
            // and the all-day dates alike.
            binding.Path = "FormatDate";
            return binding;
        }
    }

    /// <summary>
    /// TwoWay so picking a date writes back to DateIn; the timed and all-day date editors share
    /// this binding, so both show the same value.
    /// </summary>
    private Binding BindingDateIn
    {
        get
        {
            var binding = new Binding();
            binding.Path = "DateIn";
            binding.Mode = BindingMode.TwoWay;
            return binding;
        }
    }

    private BindingBase LabelIn
    {
        get
        {
            // Used by both date-in editors; each call returns a new binding from TranslateBinding.
            return TranslateBinding("In");
        }
    }

    /// <summary>
    /// TwoWay for the same reason as DateIn; both date-out editors share it.
    /// </summary>
    private Binding BindingDateOut
    {
        get
        {
            var binding = new Binding();
            binding.Path = "DateOut";
            binding.Mode = BindingMode.TwoWay;
            return binding;
        }
    }

    private BindingBase LabelOut
    {
        get
        {
            return TranslateBinding("Out");
        }
    }

    /// <summary>
    /// Uses the default binding mode, unlike the date bindings, so no mode is forced here.
    /// </summary>
    private Binding HourInBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "HourIn";
            return binding;
        }
    }

    private BindingBase LabelHour
    {
        get
        {
            // Both time editors take their label from here. Because the getter builds a new
            // binding on every call, the two targets never share one.
            return TranslateBinding("Hour");
        }
    }

    private Binding HourOutBinding
    {
        get
        {
            var binding = new Binding();
            // Feeds the second time editor, which is fixed to 24-hour format like the first.
            binding.Path = "HourOut";
            return binding;
        }
    }

    /// <summary>
    /// Drives both the switch and the visibility of the all-day date row.
    /// </summary>
    private Binding BindingIsAllDayEvent
    {
        get
        {
            var binding = new Binding();
            binding.Path = "IsAllDayEvent";
            return binding;
        }
    }

    private Binding GenderYesNoBinding
    {
        get
        {
            var binding = new Binding();
            // The path is LabelYesNo, whatever the property name suggests; its text appears to the
            // right of the all-day switch.
            binding.Path = "LabelYesNo";
            return binding;
        }
    }

    /// <summary>
    /// One error flag drives the error state of all four date editors at once.
    /// </summary>
    private Binding BindingErrorDates
    {
        get
        {
            var binding = new Binding();
            binding.Path = "ErrorDates";
            return binding;
        }
    }

    /// <summary>
    /// Shows or hides the timed date-and-hour rows; this is kept separate from IsAllDayEvent.
    /// </summary>
    private Binding HourVisibleBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "HourVisible";
            return binding;
        }
    }

    private Binding ListLeaveTypesBinding
    {
        get
        {
            var binding = new Binding();
            // Each item is shown and filtered by its Namel18N member. The filter keeps only the
            // items whose display text starts with what was typed.
            binding.Path = "LeavesTypesList";
            return binding;
        }
    }

    private Binding LeaveTypeSelectedBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "LeaveTypeSelected";
            return binding;
        }
    }

    private Binding BindingContextShiftList
    {
        get
        {
            var binding = new Binding();
            // The items are shown by their Name member, in the shift text color.
            binding.Path = "UserShifts";
            return binding;
        }
    }

    private Binding ShiftSelectedBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "SelectedShift";
            return binding;
        }
    }

    private Binding ShiftErrorBinding
    {
        get
        {
            var binding = new Binding();
            // Puts the shift box into its error state, separately from the date error flag.
            binding.Path = "Error_NoShift";
            return binding;
        }
    }

    /// <summary>
    /// When this is false, the shift box draws its disabled colors, which are set to look like the
    /// enabled ones.
    /// </summary>
    private Binding ShiftBoxDropDownEnableBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "ShiftBoxDropDownEnable";
            return binding;
        }
    }

    private Binding BindingRemarks
    {
        get
        {
            var binding = new Binding();
            // This is the text of the 75-unit-high multiline remarks editor.
            binding.Path = "Remarks";
            return binding;
        }
    }

    private Binding ListBinding
    {
        get
        {
            var binding = new Binding();
            // Each item in this collection becomes the BindingContext of one row built from the
            // template. FileName, NameItalic, ImageButton, IsAttachmentFile, Date and Time are
            // therefore looked up on the item, not on the page's context.
            binding.Path = "AttachmentsList";
            return binding;
        }
    }

    private Binding ButtonBinding
    {
        get
        {
            var binding = new Binding();
            // Bound to the add button with no command parameter, unlike the per-row commands.
            binding.Path = "AddAttachment";
            return binding;
        }
    }

    private Binding BindingContextIsImpersonate
    {
        get
        {
            var binding = new Binding();
            // Controls only the visibility of the impersonation banner; the form itself is not
            // affected.
            binding.Path = "IsImpersonate";
            return binding;
        }
    }

    private Binding IsNotEditBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "IsNotEdit";
            // Attachment rows have the attachment item as BindingContext, so the edit flag is
            // looked up on the nearest ancestor whose BindingContext is an EditLeaveViewModel, not
            // on the item.
            binding.Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditLeaveViewModel));
            return binding;
        }
    }

    private Binding NameXBinding
    {
        get
        {
            var binding = new Binding();
            // The row label shows this on one line and cuts off the end if the text is too long.
            binding.Path = "FileName";
            return binding;
        }
    }

    private Binding NameItalicBinding
    {
        get
        {
            var binding = new Binding();
            // Sets the font attributes of the name, date and time labels of a row together, so the
            // value must convert to FontAttributes.
            binding.Path = "NameItalic";
            return binding;
        }
    }

    private Binding ImageButtonX
    {
        get
        {
            var binding = new Binding();
            // Read from the attachment item, so each row can show a different icon on its view
            // button.
            binding.Path = "ImageButton";
            return binding;
        }
    }

    private Binding AttachmentViewCommandBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "AttachmentViewCommand";
            // The view command lives on the view model, not on each attachment; the row passes
            // itself as the command parameter through the "." binding.
            binding.Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditLeaveViewModel));
            return binding;
        }
    }

    private Binding AttachmentFileBinding
    {
        get
        {
            var binding = new Binding();
            // Visibility of the view button comes from the item, while its enabled state comes
            // from the view model's IsNotEdit. A row can therefore show the button yet have it
            // disabled.
            binding.Path = "IsAttachmentFile";
            return binding;
        }
    }

    private Binding RemoveCommandBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "RemoveAttachment";
            // Same ancestor lookup as the view command; the removed attachment arrives as the
            // command parameter.
            binding.Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditLeaveViewModel));
            return binding;
        }
    }

    private Binding DateAttachmentsBinding
    {
        get
        {
            var binding = new Binding();
            // Date and Time go to two separate labels placed side by side under the file name.
            binding.Path = "Date";
            return binding;
        }
    }

    private Binding TimeAttachmentsBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "Time";
            return binding;
        }
    }

    private Binding SaveButtonBinding
    {
        get
        {
            var binding = new Binding();
            // The Save button is shown only when IsReady is true, so this command can only be
            // reached after the form is visible.
            binding.Path = "SaveButton";
            return binding;
        }
    }

    /// <summary>
    /// Gates both the form and the Save button, so nothing can be edited or saved before loading
    /// finishes.
    /// </summary>
    private Binding IsReadyBinding
    {
        get
        {
            var binding = new Binding();
            binding.Path = "IsReady";
            return binding;
        }
    }
}
}
