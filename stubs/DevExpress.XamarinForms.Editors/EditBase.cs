// Stand-in for DevExpress.XamarinForms (not served here).
// EditBase: what every editor has (label, error, box and icon settings) and its plain view: the
// label text, the editor's own value view, the icons and the error text, one under the other.
using System.Windows.Input;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public abstract class EditBase : ContentView
    {
        public static readonly BindableProperty LabelTextProperty = Create(nameof(LabelText), typeof(string), null, OnLabelChanged);
        public static readonly BindableProperty LabelColorProperty = Create(nameof(LabelColor), typeof(Color), Color.Default);
        /// <summary>
        /// IsLabelFloating, LabelColor and FocusedLabelColor are never read in this stub; the label
        /// is always a plain line above the box, unlike DevExpress, where it floats over the box
        /// border in these colours.
        /// </summary>
        public static readonly BindableProperty IsLabelFloatingProperty = Create(nameof(IsLabelFloating), typeof(bool), true);
        public static readonly BindableProperty FocusedLabelColorProperty = Create(nameof(FocusedLabelColor), typeof(Color), Color.Default);
        /// <summary>
        /// PlaceholderText only triggers a refresh of the value view and is never shown, whereas
        /// DevExpress shows it in the box while the editor has no value.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextProperty = Create(nameof(PlaceholderText), typeof(string), null, OnValueViewChanged);
        public static readonly BindableProperty PlaceholderColorProperty = Create(nameof(PlaceholderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty HasErrorProperty = Create(nameof(HasError), typeof(bool), false, OnErrorChanged);
        public static readonly BindableProperty ErrorTextProperty = Create(nameof(ErrorText), typeof(string), null, OnErrorChanged);
        public static readonly BindableProperty ErrorColorProperty = Create(nameof(ErrorColor), typeof(Color), Color.Default);
        public static readonly BindableProperty IsErrorIconVisibleProperty = Create(nameof(IsErrorIconVisible), typeof(bool), true);
        public static readonly BindableProperty IsReadOnlyProperty = Create(nameof(IsReadOnly), typeof(bool), false, OnValueViewChanged);
        /// <summary>
        /// TextColor, TextFontSize, TextFontAttributes, TextFontFamily and TextHorizontalAlignment
        /// are stored but never read in this stub, so the value view keeps Label defaults;
        /// DevExpress applies them to the editor's text.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = Create(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty TextFontSizeProperty = Create(nameof(TextFontSize), typeof(double), -1d);
        public static readonly BindableProperty TextFontAttributesProperty = Create(nameof(TextFontAttributes), typeof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty TextFontFamilyProperty = Create(nameof(TextFontFamily), typeof(string), null);
        public static readonly BindableProperty TextHorizontalAlignmentProperty = Create(nameof(TextHorizontalAlignment), typeof(TextAlignment), TextAlignment.Start);
        /// <summary>
        /// BoxHeight, CornerRadius and every border, disabled and icon colour or thickness below
        /// are stored but never read here, so they change nothing on screen, unlike DevExpress,
        /// where they style the editor's box and icons.
        /// </summary>
        public static readonly BindableProperty BoxHeightProperty = Create(nameof(BoxHeight), typeof(double), -1d);
        public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), typeof(CornerRadius), default(CornerRadius));
        public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty = Create(nameof(BorderThickness), typeof(double), 1d);
        public static readonly BindableProperty FocusedBorderColorProperty = Create(nameof(FocusedBorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty FocusedBorderThicknessProperty = Create(nameof(FocusedBorderThickness), typeof(double), 2d);
        public static readonly BindableProperty DisabledBorderColorProperty = Create(nameof(DisabledBorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty DisabledBorderThicknessProperty = Create(nameof(DisabledBorderThickness), typeof(double), 1d);
        public static readonly BindableProperty DisabledLabelColorProperty = Create(nameof(DisabledLabelColor), typeof(Color), Color.Default);
        public static readonly BindableProperty DisabledTextColorProperty = Create(nameof(DisabledTextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty DisabledIconColorProperty = Create(nameof(DisabledIconColor), typeof(Color), Color.Default);
        public static readonly BindableProperty IconColorProperty = Create(nameof(IconColor), typeof(Color), Color.Default);
        public static readonly BindableProperty StartIconProperty = Create(nameof(StartIcon), typeof(ImageSource), null, OnIconsChanged);
        public static readonly BindableProperty IsStartIconVisibleProperty = Create(nameof(IsStartIconVisible), typeof(bool), true, OnIconsChanged);
        public static readonly BindableProperty EndIconProperty = Create(nameof(EndIcon), typeof(ImageSource), null, OnIconsChanged);
        public static readonly BindableProperty EndIconColorProperty = Create(nameof(EndIconColor), typeof(Color), Color.Default);
        public static readonly BindableProperty EndIconCommandProperty = Create(nameof(EndIconCommand), typeof(ICommand), null);
        public static readonly BindableProperty IsEndIconVisibleProperty = Create(nameof(IsEndIconVisible), typeof(bool), true, OnIconsChanged);
        public static readonly BindableProperty ClearIconVisibilityProperty = Create(nameof(ClearIconVisibility), typeof(IconVisibility), IconVisibility.Auto, OnIconsChanged);
        public static readonly BindableProperty ClearIconCommandProperty = Create(nameof(ClearIconCommand), typeof(ICommand), null);

        readonly Label labelView = new Label { IsVisible = false };
        /// <summary>
        /// The error text is always red in this stub: ErrorColor is never read and no error icon is
        /// drawn whatever IsErrorIconVisible says, while DevExpress paints the error in ErrorColor
        /// and can show an error icon.
        /// </summary>
        readonly Label errorView = new Label { IsVisible = false, TextColor = Color.Red };
        readonly Image startIconView = new Image { IsVisible = false };
        readonly ImageButton endIconView = new ImageButton { IsVisible = false, AutomationId = "EndIcon" };
        readonly ImageButton clearIconView = new ImageButton { IsVisible = false, AutomationId = "ClearIcon" };
        readonly ContentView valueHost = new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand };

        protected EditBase()
        {
            endIconView.Clicked += (sender, e) => ExecuteCommand(EndIconCommand, null);
            clearIconView.Clicked += (sender, e) => Clear();
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    labelView,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { startIconView, valueHost, clearIconView, endIconView }
                    },
                    errorView
                }
            };
        }

        public string LabelText { get => (string)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
        public Color LabelColor { get => (Color)GetValue(LabelColorProperty); set => SetValue(LabelColorProperty, value); }
        public bool IsLabelFloating { get => (bool)GetValue(IsLabelFloatingProperty); set => SetValue(IsLabelFloatingProperty, value); }
        public Color FocusedLabelColor { get => (Color)GetValue(FocusedLabelColorProperty); set => SetValue(FocusedLabelColorProperty, value); }
        public string PlaceholderText { get => (string)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public Color ErrorColor { get => (Color)GetValue(ErrorColorProperty); set => SetValue(ErrorColorProperty, value); }
        public bool IsErrorIconVisible { get => (bool)GetValue(IsErrorIconVisibleProperty); set => SetValue(IsErrorIconVisibleProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double TextFontSize { get => (double)GetValue(TextFontSizeProperty); set => SetValue(TextFontSizeProperty, value); }
        public FontAttributes TextFontAttributes { get => (FontAttributes)GetValue(TextFontAttributesProperty); set => SetValue(TextFontAttributesProperty, value); }
        public string TextFontFamily { get => (string)GetValue(TextFontFamilyProperty); set => SetValue(TextFontFamilyProperty, value); }
        public TextAlignment TextHorizontalAlignment { get => (TextAlignment)GetValue(TextHorizontalAlignmentProperty); set => SetValue(TextHorizontalAlignmentProperty, value); }
        public double BoxHeight { get => (double)GetValue(BoxHeightProperty); set => SetValue(BoxHeightProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Color FocusedBorderColor { get => (Color)GetValue(FocusedBorderColorProperty); set => SetValue(FocusedBorderColorProperty, value); }
        public double FocusedBorderThickness { get => (double)GetValue(FocusedBorderThicknessProperty); set => SetValue(FocusedBorderThicknessProperty, value); }
        public Color DisabledBorderColor { get => (Color)GetValue(DisabledBorderColorProperty); set => SetValue(DisabledBorderColorProperty, value); }
        public double DisabledBorderThickness { get => (double)GetValue(DisabledBorderThicknessProperty); set => SetValue(DisabledBorderThicknessProperty, value); }
        public Color DisabledLabelColor { get => (Color)GetValue(DisabledLabelColorProperty); set => SetValue(DisabledLabelColorProperty, value); }
        public Color DisabledTextColor { get => (Color)GetValue(DisabledTextColorProperty); set => SetValue(DisabledTextColorProperty, value); }
        public Color DisabledIconColor { get => (Color)GetValue(DisabledIconColorProperty); set => SetValue(DisabledIconColorProperty, value); }
        public Color IconColor { get => (Color)GetValue(IconColorProperty); set => SetValue(IconColorProperty, value); }
        public ImageSource StartIcon { get => (ImageSource)GetValue(StartIconProperty); set => SetValue(StartIconProperty, value); }
        public bool IsStartIconVisible { get => (bool)GetValue(IsStartIconVisibleProperty); set => SetValue(IsStartIconVisibleProperty, value); }
        public ImageSource EndIcon { get => (ImageSource)GetValue(EndIconProperty); set => SetValue(EndIconProperty, value); }
        public Color EndIconColor { get => (Color)GetValue(EndIconColorProperty); set => SetValue(EndIconColorProperty, value); }
        public ICommand EndIconCommand { get => (ICommand)GetValue(EndIconCommandProperty); set => SetValue(EndIconCommandProperty, value); }
        public bool IsEndIconVisible { get => (bool)GetValue(IsEndIconVisibleProperty); set => SetValue(IsEndIconVisibleProperty, value); }
        public IconVisibility ClearIconVisibility { get => (IconVisibility)GetValue(ClearIconVisibilityProperty); set => SetValue(ClearIconVisibilityProperty, value); }
        public ICommand ClearIconCommand { get => (ICommand)GetValue(ClearIconCommandProperty); set => SetValue(ClearIconCommandProperty, value); }

        /// <summary>The value as the editor shows it.</summary>
        public abstract string DisplayText { get; }

        /// <summary>Whether the editor holds a value the clear icon can take away.</summary>
        protected virtual bool HasValue => !string.IsNullOrEmpty(DisplayText);

        /// <summary>What a tap on the clear icon does: the value goes and ClearIconCommand runs.</summary>
        public void Clear()
        {
            if (IsReadOnly || !IsEnabled)
                return;
            ClearValue();
            ExecuteCommand(ClearIconCommand, null);
        }

        protected abstract void ClearValue();

        /// <summary>Puts the editor's own view (an entry or a label of its value) in the box.</summary>
        protected void SetValueView(View view)
        {
            valueHost.Content = view;
        }

        /// <summary>Called when the shown value changes, so the value view and the icons follow it.</summary>
        protected virtual void OnDisplayTextChanged()
        {
            UpdateIcons();
        }

        protected static BindableProperty Create(string name, System.Type type, object defaultValue, BindableProperty.BindingPropertyChangedDelegate changed = null, BindingMode mode = BindingMode.OneWay)
        {
            return BindableProperty.Create(name, type, typeof(EditBase), defaultValue, mode, propertyChanged: changed);
        }

        protected static void ExecuteCommand(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }

        static void OnLabelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var edit = (EditBase)bindable;
            edit.labelView.Text = (string)newValue;
            edit.labelView.IsVisible = !string.IsNullOrEmpty((string)newValue);
        }

        static void OnErrorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var edit = (EditBase)bindable;
            edit.errorView.Text = edit.ErrorText;
            edit.errorView.IsVisible = edit.HasError && !string.IsNullOrEmpty(edit.ErrorText);
        }

        static void OnValueViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EditBase)bindable).OnDisplayTextChanged();
        }

        static void OnIconsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EditBase)bindable).UpdateIcons();
        }

        void UpdateIcons()
        {
            startIconView.Source = StartIcon;
            startIconView.IsVisible = StartIcon != null && IsStartIconVisible;
            endIconView.Source = EndIcon;
            endIconView.IsVisible = EndIcon != null && IsEndIconVisible;
            // Auto shows the icon only while the editor has focus, which a headless editor never has.
            clearIconView.IsVisible = ClearIconVisibility == IconVisibility.Always && HasValue && !IsReadOnly;
        }
    }
}
