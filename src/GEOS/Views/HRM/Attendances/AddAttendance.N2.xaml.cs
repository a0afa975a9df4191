/*
 * Builds the new-attendance page in code: an impersonation banner, then a form with shift, In and
 * Out date-time rows, work type and location fields, then a save button, all bound by property
 * name to the page's binding context. Visible text comes from Translate bindings, and colors and
 * font sizes come from application resources, so those keys must exist before the page is built.
 * Each static helper returns a detached view, and InitializeComponent adds them to the form from
 * top to bottom.
 */
using DevExpress.XamarinForms.Editors;
using GEOS.ViewModels.HRM.Attendances;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
    public partial class AddAttendance : ContentPage
    {
        /// <summary>
        /// The form and the save button both bind to IsReady, so they stay hidden until that flag
        /// is set, while the banner only depends on IsImpersonate.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(TitleProperty, Translate("NewAttendance"));
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                IconOverride = Device.RuntimePlatform == Device.iOS ? ImageSource.FromFile("ic_arrow_back_ios") : null
            });

            var pageLayout = new StackLayout();

            var impersonateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(-15)
            };
            impersonateLayout.Children.Add(new Label
            {
                TextColor = Color.White,
                Text = "Impersonate:",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            });
            var impersonateUserLabel = new Label { TextColor = Color.White, FontSize = 14 };
            impersonateUserLabel.SetBinding(Label.TextProperty, "ImpersonateUser");
            impersonateLayout.Children.Add(impersonateUserLabel);

            var impersonateFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#00509F"),
                HeightRequest = -10,
                Margin = new Thickness(-1.5, 0, -1.5, -10),
                Content = impersonateLayout
            };
            impersonateFrame.SetBinding(VisualElement.IsVisibleProperty, "IsImpersonate");
            pageLayout.Children.Add(impersonateFrame);

            var formLayout = new StackLayout { Padding = new Thickness(10) };
            formLayout.SetBinding(VisualElement.IsVisibleProperty, "IsReady");

            var shiftComboBox = new ComboBoxEdit
            {
                DisplayMember = "Name",
                DisabledIconColor = Color.Transparent,
                DisabledBorderColor = GetResource<Color>("Primary"),
                DisabledLabelColor = GetResource<Color>("Primary"),
                DisabledTextColor = GetResource<Color>("TextBoxsColor"),
                DisabledBorderThickness = 1.5,
                ItemTemplate = CreateShiftTemplate()
            };
            shiftComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, "UserShifts");
            shiftComboBox.SetBinding(EditBase.LabelTextProperty, Translate("Shift"));
            shiftComboBox.SetBinding(EditBase.ErrorTextProperty, Translate("NoShift_selectionError"));
            shiftComboBox.SetBinding(EditBase.HasErrorProperty, "Error_NoShift");
            shiftComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedShift");
            shiftComboBox.SetBinding(VisualElement.IsEnabledProperty, "ShiftBoxDropDownEnable");
            formLayout.Children.Add(shiftComboBox);

            formLayout.Children.Add(CreateSectionHeader("ic_attIn.png", "In"));
            formLayout.Children.Add(CreateDateTimeRow("DateIn", "HourIn"));
            formLayout.Children.Add(CreateSectionHeader("ic_attOut.png", "Out"));
            formLayout.Children.Add(CreateDateTimeRow("DateOut", "HourOut"));

            var workTypeComboBox = new ComboBoxEdit
            {
                DisplayMember = "Namel18N",
                ApplyItemTemplateToSelectedItem = true,
                IsFilterEnabled = true,
                FilterMode = FilterMode.Contains,
                IsLabelFloating = false,
                ItemTemplate = CreateEnumeratedItemTemplate()
            };
            workTypeComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, "WorkTypesList");
            workTypeComboBox.SetBinding(EditBase.LabelTextProperty, Translate("Type"));
            workTypeComboBox.SetBinding(EditBase.ErrorTextProperty, Translate("SelectTypeWork"));
            workTypeComboBox.SetBinding(EditBase.HasErrorProperty, "Error_NoType");
            workTypeComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, "WorkTypeSelected");
            formLayout.Children.Add(workTypeComboBox);

            var locationGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Margin = new Thickness(0, 5, 0, -5)
            };

            var locationLabel = new Label
            {
                FontSize = GetResource<double>("fontBoxes"),
                TextColor = GetResource<Color>("Primary"),
                VerticalOptions = LayoutOptions.Center
            };
            locationLabel.SetBinding(Label.TextProperty, Translate("Location"));
            Grid.SetColumn(locationLabel, 0);
            locationGrid.Children.Add(locationLabel);

            var locationSwitch = new Switch { VerticalOptions = LayoutOptions.Center };
            locationSwitch.SetBinding(Switch.IsToggledProperty, "SwitcherLocation");
            Grid.SetColumn(locationSwitch, 1);
            locationGrid.Children.Add(locationSwitch);

            var locationLine = new BoxView
            {
                BackgroundColor = GetResource<Color>("Primary"),
                HeightRequest = 1.25,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(locationLine, 2);
            locationGrid.Children.Add(locationLine);

            var mapButton = new ImageButton
            {
                Source = "ic_location",
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 20,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(mapButton, 3);
            mapButton.SetBinding(VisualElement.IsVisibleProperty, "LocationVisible");
            mapButton.SetBinding(ImageButton.CommandProperty, "OpenMap");
            locationGrid.Children.Add(mapButton);
            formLayout.Children.Add(locationGrid);

            var coordinatesGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Padding = new Thickness(30, 0, 30, 10)
            };
            coordinatesGrid.SetBinding(VisualElement.IsVisibleProperty, "LocationVisible");

            var latitudeEdit = CreateCoordinateEdit("Latitude");
            Grid.SetColumn(latitudeEdit, 0);
            coordinatesGrid.Children.Add(latitudeEdit);

            var longitudeEdit = CreateCoordinateEdit("Longitude");
            Grid.SetColumn(longitudeEdit, 1);
            coordinatesGrid.Children.Add(longitudeEdit);
            formLayout.Children.Add(coordinatesGrid);

            var coordinatesLine = new BoxView
            {
                BackgroundColor = GetResource<Color>("Primary"),
                HeightRequest = 1.25
            };
            coordinatesLine.SetBinding(VisualElement.IsVisibleProperty, "LocationVisible");
            formLayout.Children.Add(coordinatesLine);

            pageLayout.Children.Add(formLayout);

            var saveButton = new Button
            {
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 0, 0, 10) : default(Thickness),
                ImageSource = "ic_action_save2",
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            saveButton.SetBinding(Button.TextProperty, Translate("Save"));
            saveButton.SetBinding(VisualElement.IsVisibleProperty, "IsReady");
            saveButton.SetBinding(Button.CommandProperty, "SaveButton");
            pageLayout.Children.Add(saveButton);

            Content = new ScrollView { Content = pageLayout };
        }

        /// <summary>
        /// The icon stays in the default column 0, the translated label goes in column 1, and the
        /// line takes the remaining star width in column 2.
        /// </summary>
        private static Grid CreateSectionHeader(string icon, string textKey)
        {
            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Margin = new Thickness(0, 2.5, 0, -2.5)
            };

            header.Children.Add(new Image
            {
                Source = icon,
                HeightRequest = 25,
                WidthRequest = 25
            });

            var label = new Label
            {
                FontSize = GetResource<double>("fontBoxes"),
                TextColor = GetResource<Color>("Primary"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            label.SetBinding(Label.TextProperty, Translate(textKey));
            Grid.SetColumn(label, 1);
            header.Children.Add(label);

            var line = new BoxView
            {
                BackgroundColor = GetResource<Color>("Primary"),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(line, 2);
            header.Children.Add(line);

            return header;
        }

        /// <summary>
        /// The date binds TwoWay explicitly, while the time uses the property's default mode. Both
        /// rows share ErrorDates and ErrorHours, so the In and Out rows show errors together.
        /// </summary>
        private static Grid CreateDateTimeRow(string dateProperty, string hourProperty)
        {
            var row = new Grid();

            var dateEdit = new DateEdit();
            Grid.SetColumn(dateEdit, 0);
            dateEdit.SetBinding(DateEdit.DateProperty, new Binding(dateProperty, BindingMode.TwoWay));
            dateEdit.SetBinding(EditBase.LabelTextProperty, Translate("Date"));
            dateEdit.SetBinding(DateEdit.DisplayFormatProperty, "FormatDate");
            dateEdit.SetBinding(EditBase.HasErrorProperty, "ErrorDates");
            row.Children.Add(dateEdit);

            var timeEdit = new TimeEdit
            {
                TimeFormatMode = TimeFormatMode.HourFormat24,
                ErrorColor = Color.Red
            };
            Grid.SetColumn(timeEdit, 1);
            timeEdit.SetBinding(TimeEdit.TimeProperty, hourProperty);
            timeEdit.SetBinding(EditBase.LabelTextProperty, Translate("Hour"));
            timeEdit.SetBinding(EditBase.HasErrorProperty, "ErrorHours");
            row.Children.Add(timeEdit);

            return row;
        }

        /// <summary>
        /// One name is both the value path and the translation key, so "Latitude" binds the
        /// Latitude property and the Latitude label.
        /// </summary>
        private static TextEdit CreateCoordinateEdit(string property)
        {
            var edit = new TextEdit
            {
                IsReadOnly = true,
                BorderColor = Color.Silver,
                TextColor = Color.Silver,
                LabelColor = Color.Silver,
                FocusedBorderColor = Color.Silver,
                FocusedLabelColor = Color.Silver
            };
            edit.SetBinding(TextEditBase.TextProperty, property);
            edit.SetBinding(EditBase.LabelTextProperty, Translate(property));
            return edit;
        }

        private static BindingBase Translate(string text)
        {
            // Calls the markup extension directly with a null service provider, which yields the
            // same binding the XAML markup would.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            // A missing key or a value of another type makes the lookup or the cast throw.
            return (T)Application.Current.Resources[key];
        }
    }
}
