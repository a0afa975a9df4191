// Stand-in for DevExpress.XamarinForms (not served here).
// The scheduler's data: SchedulerDataStorage and its DataSource, which turn the items of
// AppointmentsSource into AppointmentItems through AppointmentMappings, and give each its label's
// colour through AppointmentLabelsSource and AppointmentLabelMappings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DevExpress.XamarinForms.Core.Internal;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Scheduler
{
    public class SchedulerDataStorage : BindableObject
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(DataSource), typeof(SchedulerDataStorage), null, propertyChanged: OnDataSourceChanged);

        public DataSource DataSource { get => (DataSource)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        internal event EventHandler Changed;

        /// <summary>The appointments that fall within the days from start up to end.</summary>
        internal IList<AppointmentItem> GetAppointments(DateTime start, DateTime end)
        {
            // Appointments are picked by a plain overlap test on each item's own Start and End,
            // with no recurring occurrences expanded, unlike the DevExpress scheduler storage,
            // which also yields occurrences of recurring appointments.
            return DataSource?.GetAppointments().Where(a => a.Start < end && a.End >= start).OrderBy(a => a.Start).ToList()
                ?? new List<AppointmentItem>();
        }

        internal Color GetLabelColor(object labelId)
        {
            return DataSource?.GetLabelColor(labelId) ?? Color.Default;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (DataSource != null)
                SetInheritedBindingContext(DataSource, BindingContext);
        }

        static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var storage = (SchedulerDataStorage)bindable;
            if (oldValue is DataSource oldSource)
                oldSource.Changed -= storage.OnSourceChanged;
            if (newValue is DataSource newSource)
            {
                newSource.Changed += storage.OnSourceChanged;
                SetInheritedBindingContext(newSource, storage.BindingContext);
            }
            storage.OnSourceChanged(storage, EventArgs.Empty);
        }

        void OnSourceChanged(object sender, EventArgs e)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DataSource : BindableObject
    {
        public static readonly BindableProperty AppointmentsSourceProperty = BindableProperty.Create(nameof(AppointmentsSource), typeof(IEnumerable), typeof(DataSource), null, propertyChanged: OnSourceChanged);
        public static readonly BindableProperty AppointmentLabelsSourceProperty = BindableProperty.Create(nameof(AppointmentLabelsSource), typeof(IEnumerable), typeof(DataSource), null, propertyChanged: OnSourceChanged);
        public static readonly BindableProperty AppointmentMappingsProperty = BindableProperty.Create(nameof(AppointmentMappings), typeof(AppointmentMappings), typeof(DataSource), null, propertyChanged: OnSourceChanged);
        public static readonly BindableProperty AppointmentLabelMappingsProperty = BindableProperty.Create(nameof(AppointmentLabelMappings), typeof(AppointmentLabelMappings), typeof(DataSource), null, propertyChanged: OnSourceChanged);

        public IEnumerable AppointmentsSource { get => (IEnumerable)GetValue(AppointmentsSourceProperty); set => SetValue(AppointmentsSourceProperty, value); }
        public IEnumerable AppointmentLabelsSource { get => (IEnumerable)GetValue(AppointmentLabelsSourceProperty); set => SetValue(AppointmentLabelsSourceProperty, value); }
        public AppointmentMappings AppointmentMappings { get => (AppointmentMappings)GetValue(AppointmentMappingsProperty); set => SetValue(AppointmentMappingsProperty, value); }
        public AppointmentLabelMappings AppointmentLabelMappings { get => (AppointmentLabelMappings)GetValue(AppointmentLabelMappingsProperty); set => SetValue(AppointmentLabelMappingsProperty, value); }

        internal event EventHandler Changed;

        internal IEnumerable<AppointmentItem> GetAppointments()
        {
            if (AppointmentsSource == null)
                yield break;
            var mappings = AppointmentMappings ?? new AppointmentMappings();
            foreach (var source in AppointmentsSource)
            {
                if (source is AppointmentItem item)
                {
                    yield return item;
                    continue;
                }
                var start = ToDate(MemberPath.GetValue(source, mappings.Start));
                var end = ToDate(MemberPath.GetValue(source, mappings.End));
                yield return new AppointmentItem
                {
                    Id = ToInt(MemberPath.GetValue(source, mappings.Id)),
                    Start = start,
                    End = end < start ? start : end,
                    Subject = MemberPath.GetText(MemberPath.GetValue(source, mappings.Subject), null),
                    Description = MemberPath.GetText(MemberPath.GetValue(source, mappings.Description), null),
                    LabelId = ToInt(MemberPath.GetValue(source, mappings.LabelId))
                };
            }
        }

        internal Color GetLabelColor(object labelId)
        {
            if (AppointmentLabelsSource == null)
                return Color.Default;
            var mappings = AppointmentLabelMappings ?? new AppointmentLabelMappings();
            foreach (var label in AppointmentLabelsSource)
            {
                if (!Equals(ToInt(MemberPath.GetValue(label, mappings.Id)), ToInt(labelId)))
                    continue;
                var color = MemberPath.GetValue(label, mappings.Color);
                if (color is Color value)
                    return value;
                if (color is string text && !string.IsNullOrEmpty(text))
                    return Color.FromHex(text);
            }
            return Color.Default;
        }

        static DateTime ToDate(object value)
        {
            if (value is DateTime date)
                return date;
            return value is string text && DateTime.TryParse(text, out var parsed) ? parsed : default(DateTime);
        }

        static int ToInt(object value)
        {
            return (int)MemberPath.ToDouble(value);
        }

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var source = (DataSource)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= source.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += source.OnCollectionChanged;
            source.Changed?.Invoke(source, EventArgs.Empty);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The names of the source items' members that hold each appointment field.</summary>
    public class AppointmentMappings
    {
        public string Id { get; set; } = "Id";

        public string Start { get; set; } = "Start";

        public string End { get; set; } = "End";

        public string Subject { get; set; } = "Subject";

        public string Description { get; set; } = "Description";

        public string LabelId { get; set; } = "LabelId";
    }

    /// <summary>The names of the label items' members that hold a label's id and colour.</summary>
    public class AppointmentLabelMappings
    {
        public string Id { get; set; } = "Id";

        public string Color { get; set; } = "Color";
    }

    public class AppointmentItem
    {
        public int Id { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Subject { get; set; }

        public string Description { get; set; }

        public int LabelId { get; set; }
    }
}
