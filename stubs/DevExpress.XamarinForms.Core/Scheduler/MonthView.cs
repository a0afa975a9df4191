// Stand-in for DevExpress.XamarinForms (not served here).
// MonthView: the month that holds Start, as its title and one line per appointment of that month
// ("day: subject", in the label's colour, styled by AppointmentStyle and its Customizer). Tapping
// a day raises Tap with the appointment on that day, if any.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Scheduler
{
    /// <summary>
    /// This stub shows the month as a title and one text line per appointment rather than a grid of
    /// day cells as the DevExpress month view draws, so taps arrive only through those lines.
    /// </summary>
    public class MonthView : ContentView
    {
        public static readonly BindableProperty StartProperty = BindableProperty.Create(nameof(Start), typeof(DateTime), typeof(MonthView), DateTime.Today, BindingMode.TwoWay, propertyChanged: OnViewChanged);
        /// <summary>
        /// FirstDayOfWeek is stored but never read in this stub, whereas in DevExpress it sets
        /// which weekday starts each week row.
        /// </summary>
        public static readonly BindableProperty FirstDayOfWeekProperty = BindableProperty.Create(nameof(FirstDayOfWeek), typeof(DayOfWeek), typeof(MonthView), DayOfWeek.Sunday);
        public static readonly BindableProperty DataStorageProperty = BindableProperty.Create(nameof(DataStorage), typeof(SchedulerDataStorage), typeof(MonthView), null, propertyChanged: OnDataStorageChanged);
        public static readonly BindableProperty AppointmentStyleProperty = BindableProperty.Create(nameof(AppointmentStyle), typeof(AppointmentStyle), typeof(MonthView), null, propertyChanged: OnStyleChanged);

        readonly Label title = new Label { FontAttributes = FontAttributes.Bold };
        readonly StackLayout appointments = new StackLayout();

        public MonthView()
        {
            Content = new StackLayout { Children = { title, appointments } };
            Refresh();
        }

        public DateTime Start { get => (DateTime)GetValue(StartProperty); set => SetValue(StartProperty, value); }
        public DayOfWeek FirstDayOfWeek { get => (DayOfWeek)GetValue(FirstDayOfWeekProperty); set => SetValue(FirstDayOfWeekProperty, value); }
        public SchedulerDataStorage DataStorage { get => (SchedulerDataStorage)GetValue(DataStorageProperty); set => SetValue(DataStorageProperty, value); }
        public AppointmentStyle AppointmentStyle { get => (AppointmentStyle)GetValue(AppointmentStyleProperty); set => SetValue(AppointmentStyleProperty, value); }

        public event EventHandler<SchedulerGestureEventArgs> Tap;

        /// <summary>What tapping a day cell does: Tap is raised with the first appointment of that day.</summary>
        public void TapDate(DateTime date)
        {
            var appointment = DataStorage?.GetAppointments(date.Date, date.Date.AddDays(1)).FirstOrDefault();
            Tap?.Invoke(this, new SchedulerGestureEventArgs(appointment == null ? null : new AppointmentInfo(appointment)));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (DataStorage != null)
                SetInheritedBindingContext(DataStorage, BindingContext);
            if (AppointmentStyle != null)
                SetInheritedBindingContext(AppointmentStyle, BindingContext);
        }

        void Refresh()
        {
            var month = new DateTime(Start.Year, Start.Month, 1);
            title.Text = month.ToString("Y", CultureInfo.CurrentCulture);
            appointments.Children.Clear();
            if (DataStorage == null)
                return;
            foreach (var appointment in DataStorage.GetAppointments(month, month.AddMonths(1)))
            {
                var model = new AppointmentViewModel
                {
                    BackgroundColor = DataStorage.GetLabelColor(appointment.LabelId),
                    TextColor = AppointmentStyle?.TextStyle?.Color ?? Color.Default,
                    TextFontAttributes = AppointmentStyle?.TextStyle?.FontAttributes ?? FontAttributes.None
                };
                AppointmentStyle?.Customizer?.Customize(model);
                var day = appointment.Start.Date;
                var label = new Label
                {
                    Text = day.ToString("d", CultureInfo.CurrentCulture) + ": " + appointment.Subject,
                    TextColor = model.TextColor,
                    FontAttributes = model.TextFontAttributes,
                    BackgroundColor = model.BackgroundColor
                };
                label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => TapDate(day)) });
                appointments.Children.Add(label);
            }
        }

        static void OnViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((MonthView)bindable).Refresh();
        }

        static void OnDataStorageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (MonthView)bindable;
            if (oldValue is SchedulerDataStorage oldStorage)
                oldStorage.Changed -= view.OnStorageChanged;
            if (newValue is SchedulerDataStorage newStorage)
            {
                newStorage.Changed += view.OnStorageChanged;
                SetInheritedBindingContext(newStorage, view.BindingContext);
            }
            view.Refresh();
        }

        static void OnStyleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (MonthView)bindable;
            if (newValue is AppointmentStyle style)
                SetInheritedBindingContext(style, view.BindingContext);
            view.Refresh();
        }

        void OnStorageChanged(object sender, EventArgs e)
        {
            Refresh();
        }
    }

    public class AppointmentStyle : BindableObject
    {
        public static readonly BindableProperty CustomizerProperty = BindableProperty.Create(nameof(Customizer), typeof(IAppointmentCustomizer), typeof(AppointmentStyle), null);
        public static readonly BindableProperty TextStyleProperty = BindableProperty.Create(nameof(TextStyle), typeof(TextStyle), typeof(AppointmentStyle), null);

        public IAppointmentCustomizer Customizer { get => (IAppointmentCustomizer)GetValue(CustomizerProperty); set => SetValue(CustomizerProperty, value); }
        public TextStyle TextStyle { get => (TextStyle)GetValue(TextStyleProperty); set => SetValue(TextStyleProperty, value); }
    }

    public class TextStyle : BindableObject
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(TextStyle), Color.Default);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(TextStyle), FontAttributes.None);

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    }

    public interface IAppointmentCustomizer
    {
        void Customize(AppointmentViewModel appointment);
    }

    /// <summary>How one appointment shows; a customizer may change it.</summary>
    public class AppointmentViewModel
    {
        internal AppointmentViewModel()
        {
        }

        internal Color BackgroundColor { get; set; }

        public Color TextColor { get; set; }

        public FontAttributes TextFontAttributes { get; set; }
    }

    public class AppointmentInfo
    {
        internal AppointmentInfo(AppointmentItem appointment)
        {
            Appointment = appointment;
        }

        public AppointmentItem Appointment { get; }
    }

    public class SchedulerGestureEventArgs : EventArgs
    {
        internal SchedulerGestureEventArgs(AppointmentInfo appointmentInfo)
        {
            AppointmentInfo = appointmentInfo;
        }

        /// <summary>The tapped appointment; null when the tapped day has none.</summary>
        public AppointmentInfo AppointmentInfo { get; }
    }
}
