// Stand-in for DevExpress.XamarinForms (not served here).
// The pie charts: PieChartView shows each series (a DonutSeries) as its centre label and one line
// per point ("label: value (percent%)"), the points read from PieSeriesDataAdapter.DataSource.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using DevExpress.XamarinForms.Core.Internal;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Charts
{
    public class PieChartView : ContentView
    {
        public static readonly BindableProperty ChartStyleProperty = BindableProperty.Create(nameof(ChartStyle), typeof(PieChartStyle), typeof(PieChartView), null, propertyChanged: OnChartChanged);
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(PieHint), typeof(PieChartView), null);

        readonly StackLayout points = new StackLayout();

        public PieChartView()
        {
            var series = new ObservableCollection<PieSeries>();
            series.CollectionChanged += (sender, e) =>
            {
                foreach (var item in series)
                {
                    item.Owner = this;
                    ChartElement.SetContext(item, BindingContext);
                }
                Refresh();
            };
            Series = series;
            Content = points;
        }

        public IList<PieSeries> Series { get; }

        public PieChartStyle ChartStyle { get => (PieChartStyle)GetValue(ChartStyleProperty); set => SetValue(ChartStyleProperty, value); }
        public PieHint Hint { get => (PieHint)GetValue(HintProperty); set => SetValue(HintProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in Series)
                ChartElement.SetContext(item, BindingContext);
        }

        /// <summary>
        /// Refresh lays the chart out as text: a bold label for each donut series' centre text,
        /// then one line per point, with palette colours tinting only that text; the real
        /// PieChartView draws each series as pie or donut sectors.
        /// </summary>
        internal void Refresh()
        {
            points.Children.Clear();
            var palette = ChartStyle?.Palette ?? new Color[0];
            foreach (var series in Series)
            {
                if (series is DonutSeries donut && !string.IsNullOrEmpty(donut.CenterLabel?.TextPattern))
                    points.Children.Add(new Label { Text = donut.CenterLabel.TextPattern, FontAttributes = FontAttributes.Bold });
                var data = series.Data?.GetPoints() ?? new List<KeyValuePair<string, double>>();
                var total = data.Sum(p => p.Value);
                for (var index = 0; index < data.Count; index++)
                {
                    var percent = total == 0 ? 0 : data[index].Value * 100 / total;
                    points.Children.Add(new Label
                    {
                        Text = string.Format(CultureInfo.CurrentCulture, "{0}: {1} ({2:0.#}%)", data[index].Key, data[index].Value, percent),
                        TextColor = palette.Length > 0 ? palette[index % palette.Length] : Color.Default
                    });
                }
            }
        }

        static void OnChartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PieChartView)bindable).Refresh();
        }
    }

    /// <summary>A chart part bound to data: it takes the chart's binding context and tells its chart when it changes.</summary>
    public abstract class ChartElement : BindableObject
    {
        internal ChartElement Parent { get; set; }

        internal virtual void OnChanged()
        {
            Parent?.OnChanged();
        }

        internal static void SetContext(BindableObject element, object context)
        {
            if (element != null)
                SetInheritedBindingContext(element, context);
        }

        protected static void OnElementChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var element = (ChartElement)bindable;
            if (newValue is ChartElement child)
            {
                child.Parent = element;
                SetContext(child, element.BindingContext);
            }
            element.OnChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in Children)
                SetContext(child, BindingContext);
        }

        internal virtual IEnumerable<ChartElement> Children => Enumerable.Empty<ChartElement>();
    }

    public class PieChartStyle : BindableObject
    {
        public Color[] Palette { get; set; }

        public double SeriesIndent { get; set; }
    }

    /// <summary>
    /// The stub only stores Enabled and shows no hint when a point is tapped, unlike the real
    /// chart, which pops up a hint for the touched point.
    /// </summary>
    public class PieHint : BindableObject
    {
        public static readonly BindableProperty EnabledProperty = BindableProperty.Create(nameof(Enabled), typeof(bool), typeof(PieHint), false);

        public bool Enabled { get => (bool)GetValue(EnabledProperty); set => SetValue(EnabledProperty, value); }
    }

    public abstract class PieSeries : ChartElement
    {
        public static readonly BindableProperty DataProperty = BindableProperty.Create(nameof(Data), typeof(PieSeriesDataAdapter), typeof(PieSeries), null, propertyChanged: OnElementChanged);
        public static readonly BindableProperty HintOptionsProperty = BindableProperty.Create(nameof(HintOptions), typeof(PieSeriesHintOptions), typeof(PieSeries), null);

        public PieSeriesDataAdapter Data { get => (PieSeriesDataAdapter)GetValue(DataProperty); set => SetValue(DataProperty, value); }
        public PieSeriesHintOptions HintOptions { get => (PieSeriesHintOptions)GetValue(HintOptionsProperty); set => SetValue(HintOptionsProperty, value); }

        internal PieChartView Owner { get; set; }

        internal override IEnumerable<ChartElement> Children => new ChartElement[] { Data };

        internal override void OnChanged()
        {
            Owner?.Refresh();
        }
    }

    public class DonutSeries : PieSeries
    {
        public static readonly BindableProperty CenterLabelProperty = BindableProperty.Create(nameof(CenterLabel), typeof(PieCenterTextLabel), typeof(DonutSeries), null, propertyChanged: OnElementChanged);

        public PieCenterTextLabel CenterLabel { get => (PieCenterTextLabel)GetValue(CenterLabelProperty); set => SetValue(CenterLabelProperty, value); }

        internal override IEnumerable<ChartElement> Children => new ChartElement[] { Data, CenterLabel };
    }

    public class PieCenterTextLabel : ChartElement
    {
        public static readonly BindableProperty TextPatternProperty = BindableProperty.Create(nameof(TextPattern), typeof(string), typeof(PieCenterTextLabel), null, propertyChanged: (bindable, oldValue, newValue) => ((ChartElement)bindable).OnChanged());

        public string TextPattern { get => (string)GetValue(TextPatternProperty); set => SetValue(TextPatternProperty, value); }
    }

    public class PieSeriesHintOptions : BindableObject
    {
        public static readonly BindableProperty PointTextPatternProperty = BindableProperty.Create(nameof(PointTextPattern), typeof(string), typeof(PieSeriesHintOptions), null);

        public string PointTextPattern { get => (string)GetValue(PointTextPatternProperty); set => SetValue(PointTextPatternProperty, value); }
    }

    /// <summary>Reads the label and value members of each DataSource item as a pie point.</summary>
    public class PieSeriesDataAdapter : DataAdapterBase
    {
        public static readonly BindableProperty LabelDataMemberProperty = BindableProperty.Create(nameof(LabelDataMember), typeof(string), typeof(PieSeriesDataAdapter), null, propertyChanged: (bindable, oldValue, newValue) => ((ChartElement)bindable).OnChanged());
        public static readonly BindableProperty ValueDataMemberProperty = BindableProperty.Create(nameof(ValueDataMember), typeof(string), typeof(PieSeriesDataAdapter), null, propertyChanged: (bindable, oldValue, newValue) => ((ChartElement)bindable).OnChanged());

        public string LabelDataMember { get => (string)GetValue(LabelDataMemberProperty); set => SetValue(LabelDataMemberProperty, value); }
        public string ValueDataMember { get => (string)GetValue(ValueDataMemberProperty); set => SetValue(ValueDataMemberProperty, value); }

        internal IList<KeyValuePair<string, double>> GetPoints()
        {
            return Items.Select(item => new KeyValuePair<string, double>(
                MemberPath.GetText(item, LabelDataMember),
                MemberPath.ToDouble(MemberPath.GetValue(item, ValueDataMember)))).ToList();
        }
    }

    /// <summary>A series' data: the items of DataSource, followed as they change.</summary>
    public abstract class DataAdapterBase : ChartElement
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(object), typeof(DataAdapterBase), null, propertyChanged: OnDataSourceChanged);

        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        internal IEnumerable<object> Items => DataSource is IEnumerable items ? items.Cast<object>() : Enumerable.Empty<object>();

        static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var adapter = (DataAdapterBase)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= adapter.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += adapter.OnCollectionChanged;
            adapter.OnChanged();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChanged();
        }
    }
}
