// Stand-in for DevExpress.XamarinForms (not served here).
// DateEdit and TimeEdit: keep Date / Time two-way (held within MinDate and MaxDate) and show them
// as text; the user picks a value by setting Date or Time.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public class DateEdit : EditBase
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DateEdit), null, BindingMode.TwoWay, propertyChanged: OnDateChanged, coerceValue: CoerceDate);
        public static readonly BindableProperty MinDateProperty = BindableProperty.Create(nameof(MinDate), typeof(DateTime), typeof(DateEdit), DateTime.MinValue);
        public static readonly BindableProperty MaxDateProperty = BindableProperty.Create(nameof(MaxDate), typeof(DateTime), typeof(DateEdit), DateTime.MaxValue);
        public static readonly BindableProperty DisplayFormatProperty = BindableProperty.Create(nameof(DisplayFormat), typeof(string), typeof(DateEdit), null, propertyChanged: OnFormatChanged);
        /// <summary>
        /// IsDateIconVisible is never read in this stub and no date icon is shown; a tap opens no
        /// calendar as it does in DevExpress, so Date changes only from code or a binding.
        /// </summary>
        public static readonly BindableProperty IsDateIconVisibleProperty = BindableProperty.Create(nameof(IsDateIconVisible), typeof(bool), typeof(DateEdit), true);

        readonly Label valueLabel = new Label();

        public DateEdit()
        {
            SetValueView(valueLabel);
        }

        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinDate { get => (DateTime)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }
        public DateTime MaxDate { get => (DateTime)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }
        public string DisplayFormat { get => (string)GetValue(DisplayFormatProperty); set => SetValue(DisplayFormatProperty, value); }
        public bool IsDateIconVisible { get => (bool)GetValue(IsDateIconVisibleProperty); set => SetValue(IsDateIconVisibleProperty, value); }

        public override string DisplayText => Date == null
            ? string.Empty
            : Core.Internal.MemberPath.Format(Date.Value, string.IsNullOrEmpty(DisplayFormat) ? CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern : DisplayFormat);

        protected override void ClearValue()
        {
            Date = null;
        }

        protected override void OnDisplayTextChanged()
        {
            valueLabel.Text = DisplayText;
            base.OnDisplayTextChanged();
        }

        static object CoerceDate(BindableObject bindable, object value)
        {
            var edit = (DateEdit)bindable;
            if (value is DateTime date)
            {
                if (date < edit.MinDate)
                    return edit.MinDate;
                if (date > edit.MaxDate)
                    return edit.MaxDate;
            }
            return value;
        }

        static void OnDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DateEdit)bindable).OnDisplayTextChanged();
        }

        static void OnFormatChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DateEdit)bindable).OnDisplayTextChanged();
        }
    }

    public class TimeEdit : EditBase
    {
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(DateTime?), typeof(TimeEdit), null, BindingMode.TwoWay, propertyChanged: OnTimeChanged);
        public static readonly BindableProperty TimeFormatModeProperty = BindableProperty.Create(nameof(TimeFormatMode), typeof(TimeFormatMode), typeof(TimeEdit), TimeFormatMode.Default, propertyChanged: OnFormatChanged);

        readonly Label valueLabel = new Label();

        /// <summary>
        /// As with DateEdit here, only a label is shown and a tap opens no time picker, unlike
        /// DevExpress.
        /// </summary>
        public TimeEdit()
        {
            SetValueView(valueLabel);
        }

        public DateTime? Time { get => (DateTime?)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public TimeFormatMode TimeFormatMode { get => (TimeFormatMode)GetValue(TimeFormatModeProperty); set => SetValue(TimeFormatModeProperty, value); }

        public override string DisplayText
        {
            get
            {
                if (Time == null)
                    return string.Empty;
                switch (TimeFormatMode)
                {
                    case TimeFormatMode.HourFormat24:
                        return Time.Value.ToString("HH:mm", CultureInfo.CurrentCulture);
                    case TimeFormatMode.HourFormat12:
                        return Time.Value.ToString("hh:mm tt", CultureInfo.CurrentCulture);
                    default:
                        return Time.Value.ToString("t", CultureInfo.CurrentCulture);
                }
            }
        }

        protected override void ClearValue()
        {
            Time = null;
        }

        protected override void OnDisplayTextChanged()
        {
            valueLabel.Text = DisplayText;
            base.OnDisplayTextChanged();
        }

        static void OnTimeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TimeEdit)bindable).OnDisplayTextChanged();
        }

        static void OnFormatChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TimeEdit)bindable).OnDisplayTextChanged();
        }
    }
}
