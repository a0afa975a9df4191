// Stand-in for DevExpress.XamarinForms (not served here).
// The XY charts: ChartView shows each series (bars, lines) as one line per point ("argument:
// value"), bars coloured by their PointColorizer, and the Y axis' constant lines as "axis value"
// lines. Points come from SeriesDataAdapter (ArgumentDataMember and the Value data member).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using DevExpress.XamarinForms.Core.Internal;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Charts
{
    /// <summary>
    /// Only Value here; DevExpress's ValueType also names the members of financial and bubble
    /// series, such as Open, High, Low, Close and Weight.
    /// </summary>
    public enum ValueType
    {
        Value
    }

    public interface ICustomPointColorizer
    {
        Color GetColor(ColoredPointInfo info);

        ILegendItemProvider GetLegendItemProvider();
    }

    /// <summary>What a legend shows for a colorizer's colours.</summary>
    public interface ILegendItemProvider
    {
    }

    /// <summary>The point a colorizer colours.</summary>
    public class ColoredPointInfo
    {
        internal ColoredPointInfo(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class ChartView : ContentView
    {
        /// <summary>
        /// This stub has only a Y axis; DevExpress's ChartView also has an AxisX.
        /// </summary>
        public static readonly BindableProperty AxisYProperty = BindableProperty.Create(nameof(AxisY), typeof(NumericAxisY), typeof(ChartView), null, propertyChanged: OnAxisChanged);

        readonly StackLayout points = new StackLayout();

        public ChartView()
        {
            var series = new ObservableCollection<Series>();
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

        public IList<Series> Series { get; }

        public NumericAxisY AxisY { get => (NumericAxisY)GetValue(AxisYProperty); set => SetValue(AxisYProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in Series)
                ChartElement.SetContext(item, BindingContext);
            if (AxisY != null)
                ChartElement.SetContext(AxisY, BindingContext);
        }

        internal void Refresh()
        {
            points.Children.Clear();
            foreach (var series in Series)
            {
                foreach (var point in series.Data?.GetPoints() ?? new List<KeyValuePair<object, double>>())
                {
                    var color = series is BarSeries bars && bars.PointColorizer != null
                        ? bars.PointColorizer.GetColor(new ColoredPointInfo(point.Value))
                        : Color.Default;
                    points.Children.Add(new Label
                    {
                        Text = string.Format(CultureInfo.CurrentCulture, "{0}: {1}", MemberPath.Format(point.Key, "d"), point.Value),
                        TextColor = color
                    });
                }
            }
            foreach (var line in AxisY?.ConstantLines ?? Enumerable.Empty<ConstantLine>())
            {
                points.Children.Add(new Label
                {
                    Text = MemberPath.Format(line.AxisValue, null),
                    TextColor = line.Style?.Stroke ?? Color.Default
                });
            }
        }

        static void OnAxisChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var chart = (ChartView)bindable;
            if (newValue is NumericAxisY axis)
            {
                axis.Owner = chart;
                ChartElement.SetContext(axis, chart.BindingContext);
            }
            chart.Refresh();
        }
    }

    public abstract class Series : ChartElement
    {
        public static readonly BindableProperty DataProperty = BindableProperty.Create(nameof(Data), typeof(SeriesDataAdapter), typeof(Series), null, propertyChanged: OnElementChanged);

        public SeriesDataAdapter Data { get => (SeriesDataAdapter)GetValue(DataProperty); set => SetValue(DataProperty, value); }

        internal ChartView Owner { get; set; }

        internal override IEnumerable<ChartElement> Children => new ChartElement[] { Data };

        internal override void OnChanged()
        {
            Owner?.Refresh();
        }
    }

    public class BarSeries : Series
    {
        public static readonly BindableProperty PointColorizerProperty = BindableProperty.Create(nameof(PointColorizer), typeof(ICustomPointColorizer), typeof(BarSeries), null, propertyChanged: (bindable, oldValue, newValue) => ((ChartElement)bindable).OnChanged());

        public ICustomPointColorizer PointColorizer { get => (ICustomPointColorizer)GetValue(PointColorizerProperty); set => SetValue(PointColorizerProperty, value); }
    }

    /// <summary>
    /// Lists its points like a bar series without a colorizer; the DevExpress LineSeries draws them
    /// joined by a line.
    /// </summary>
    public class LineSeries : Series
    {
    }

    /// <summary>Reads each DataSource item's argument and value members as a point.</summary>
    public class SeriesDataAdapter : DataAdapterBase
    {
        public SeriesDataAdapter()
        {
            var members = new ObservableCollection<ValueDataMember>();
            members.CollectionChanged += (sender, e) => OnChanged();
            ValueDataMembers = members;
        }

        public string ArgumentDataMember { get; set; }

        public IList<ValueDataMember> ValueDataMembers { get; }

        internal IList<KeyValuePair<object, double>> GetPoints()
        {
            // Reads only the first member marked Value; in DevExpress, a series uses the other
            // value members its kind needs.
            var valueMember = ValueDataMembers.FirstOrDefault(m => m.Type == ValueType.Value)?.Member;
            return Items.Select(item => new KeyValuePair<object, double>(
                MemberPath.GetValue(item, ArgumentDataMember),
                MemberPath.ToDouble(MemberPath.GetValue(item, valueMember)))).ToList();
        }
    }

    public class ValueDataMember
    {
        public ValueType Type { get; set; }

        public string Member { get; set; }
    }

    public class NumericAxisY : ChartElement
    {
        public NumericAxisY()
        {
            var lines = new ObservableCollection<ConstantLine>();
            lines.CollectionChanged += (sender, e) =>
            {
                foreach (var line in lines)
                {
                    line.Parent = this;
                    SetContext(line, BindingContext);
                }
                OnChanged();
            };
            ConstantLines = lines;
        }

        public IList<ConstantLine> ConstantLines { get; }

        internal ChartView Owner { get; set; }

        internal override IEnumerable<ChartElement> Children => ConstantLines;

        internal override void OnChanged()
        {
            Owner?.Refresh();
        }
    }

    public class ConstantLine : ChartElement
    {
        public static readonly BindableProperty AxisValueProperty = BindableProperty.Create(nameof(AxisValue), typeof(object), typeof(ConstantLine), null, propertyChanged: (bindable, oldValue, newValue) => ((ChartElement)bindable).OnChanged());
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(ConstantLineStyle), typeof(ConstantLine), null, propertyChanged: OnElementChanged);

        public object AxisValue { get => GetValue(AxisValueProperty); set => SetValue(AxisValueProperty, value); }
        public ConstantLineStyle Style { get => (ConstantLineStyle)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        internal override IEnumerable<ChartElement> Children => new ChartElement[] { Style };
    }

    public class ConstantLineStyle : ChartElement
    {
        public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(ConstantLineStyle), Color.Default, propertyChanged: (bindable, oldValue, newValue) => ((ChartElement)bindable).OnChanged());

        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    }
}
