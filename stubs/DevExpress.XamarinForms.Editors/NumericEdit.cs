// Stand-in for DevExpress.XamarinForms (not served here).
// NumericEdit: keeps Value (null when AllowNullValue) two-way; the user types the number in an
// Entry (or taps the up/down icons), and the value shows with DisplayFormat and Suffix.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public class NumericEdit : EditBase
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(decimal?), typeof(NumericEdit), null, BindingMode.TwoWay, propertyChanged: OnValueChanged, coerceValue: CoerceValue);
        public static readonly BindableProperty AllowNullValueProperty = BindableProperty.Create(nameof(AllowNullValue), typeof(bool), typeof(NumericEdit), false);
        public static readonly BindableProperty MaxDecimalDigitCountProperty = BindableProperty.Create(nameof(MaxDecimalDigitCount), typeof(int), typeof(NumericEdit), -1, propertyChanged: OnFormatChanged);
        public static readonly BindableProperty DisplayFormatProperty = BindableProperty.Create(nameof(DisplayFormat), typeof(string), typeof(NumericEdit), null, propertyChanged: OnFormatChanged);
        public static readonly BindableProperty SuffixProperty = BindableProperty.Create(nameof(Suffix), typeof(string), typeof(NumericEdit), null, propertyChanged: OnFormatChanged);
        public static readonly BindableProperty AffixColorProperty = BindableProperty.Create(nameof(AffixColor), typeof(Color), typeof(NumericEdit), Color.Default);
        public static readonly BindableProperty AffixFontSizeProperty = BindableProperty.Create(nameof(AffixFontSize), typeof(double), typeof(NumericEdit), -1d);
        public static readonly BindableProperty AffixFontAttributesProperty = BindableProperty.Create(nameof(AffixFontAttributes), typeof(FontAttributes), typeof(NumericEdit), FontAttributes.None);
        public static readonly BindableProperty IsUpDownIconVisibleProperty = BindableProperty.Create(nameof(IsUpDownIconVisible), typeof(bool), typeof(NumericEdit), false, propertyChanged: OnUpDownChanged);
        public static readonly BindableProperty UpDownIconAlignmentProperty = BindableProperty.Create(nameof(UpDownIconAlignment), typeof(UpDownIconAlignment), typeof(NumericEdit), UpDownIconAlignment.End, propertyChanged: OnUpDownChanged);
        public static readonly BindableProperty UpIconColorProperty = BindableProperty.Create(nameof(UpIconColor), typeof(Color), typeof(NumericEdit), Color.Default);
        public static readonly BindableProperty DownIconColorProperty = BindableProperty.Create(nameof(DownIconColor), typeof(Color), typeof(NumericEdit), Color.Default);

        readonly Entry entry = new Entry { Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand };
        readonly ImageButton upIcon = new ImageButton { AutomationId = "UpIcon", IsVisible = false };
        readonly ImageButton downIcon = new ImageButton { AutomationId = "DownIcon", IsVisible = false };
        readonly StackLayout valueLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
        bool typing;

        public NumericEdit()
        {
            entry.SetBinding(InputView.IsReadOnlyProperty, new Binding(nameof(IsReadOnly), source: this));
            entry.TextChanged += OnEntryTextChanged;
            entry.Unfocused += (sender, e) => ShowValue();
            upIcon.Clicked += (sender, e) => Step(1);
            downIcon.Clicked += (sender, e) => Step(-1);
            UpdateUpDown();
            SetValueView(valueLayout);
            ShowValue();
        }

        public decimal? Value { get => (decimal?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public bool AllowNullValue { get => (bool)GetValue(AllowNullValueProperty); set => SetValue(AllowNullValueProperty, value); }
        public int MaxDecimalDigitCount { get => (int)GetValue(MaxDecimalDigitCountProperty); set => SetValue(MaxDecimalDigitCountProperty, value); }
        public string DisplayFormat { get => (string)GetValue(DisplayFormatProperty); set => SetValue(DisplayFormatProperty, value); }
        public string Suffix { get => (string)GetValue(SuffixProperty); set => SetValue(SuffixProperty, value); }
        public Color AffixColor { get => (Color)GetValue(AffixColorProperty); set => SetValue(AffixColorProperty, value); }
        public double AffixFontSize { get => (double)GetValue(AffixFontSizeProperty); set => SetValue(AffixFontSizeProperty, value); }
        public FontAttributes AffixFontAttributes { get => (FontAttributes)GetValue(AffixFontAttributesProperty); set => SetValue(AffixFontAttributesProperty, value); }
        public bool IsUpDownIconVisible { get => (bool)GetValue(IsUpDownIconVisibleProperty); set => SetValue(IsUpDownIconVisibleProperty, value); }
        public UpDownIconAlignment UpDownIconAlignment { get => (UpDownIconAlignment)GetValue(UpDownIconAlignmentProperty); set => SetValue(UpDownIconAlignmentProperty, value); }
        public Color UpIconColor { get => (Color)GetValue(UpIconColorProperty); set => SetValue(UpIconColorProperty, value); }
        public Color DownIconColor { get => (Color)GetValue(DownIconColorProperty); set => SetValue(DownIconColorProperty, value); }

        public override string DisplayText
        {
            get
            {
                if (Value == null)
                    return string.Empty;
                var text = Core.Internal.MemberPath.Format(Value.Value, DisplayFormat);
                return string.IsNullOrEmpty(Suffix) ? text : text + " " + Suffix;
            }
        }

        protected override void ClearValue()
        {
            Value = AllowNullValue ? (decimal?)null : 0m;
        }

        /// <summary>What tapping the up (1) or down (-1) icon does.</summary>
        public void Step(int direction)
        {
            if (IsReadOnly || !IsEnabled)
                return;
            // The step is always exactly 1 in this stub, unlike DevExpress NumericEdit, whose step
            // is set by its StepValue property.
            Value = (Value ?? 0m) + direction;
        }

        void UpdateUpDown()
        {
            valueLayout.Children.Clear();
            upIcon.IsVisible = downIcon.IsVisible = IsUpDownIconVisible;
            if (UpDownIconAlignment == UpDownIconAlignment.Start)
            {
                valueLayout.Children.Add(downIcon);
                valueLayout.Children.Add(upIcon);
                valueLayout.Children.Add(entry);
            }
            else
            {
                valueLayout.Children.Add(entry);
                valueLayout.Children.Add(downIcon);
                valueLayout.Children.Add(upIcon);
            }
        }

        static void OnUpDownChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NumericEdit)bindable).UpdateUpDown();
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (typing || entry.Text == DisplayText)
                return;
            var text = entry.Text;
            if (!string.IsNullOrEmpty(Suffix) && text != null && text.EndsWith(Suffix))
                text = text.Substring(0, text.Length - Suffix.Length);
            typing = true;
            try
            {
                if (string.IsNullOrWhiteSpace(text))
                    ClearValue();
                else if (decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out var number))
                    Value = number;
            }
            finally
            {
                typing = false;
            }
        }

        void ShowValue()
        {
            if (!typing)
                entry.Text = DisplayText;
            OnDisplayTextChanged();
        }

        static object CoerceValue(BindableObject bindable, object value)
        {
            var edit = (NumericEdit)bindable;
            if (value is decimal number && edit.MaxDecimalDigitCount >= 0)
                return Math.Round(number, edit.MaxDecimalDigitCount);
            return value;
        }

        static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NumericEdit)bindable).ShowValue();
        }

        static void OnFormatChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NumericEdit)bindable).ShowValue();
        }
    }
}
