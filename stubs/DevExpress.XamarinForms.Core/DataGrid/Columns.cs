// Stand-in for DevExpress.XamarinForms (not served here).
// The grid's columns: GridColumn (field, caption, width, alignment, grouping, sorting) and the
// text, number, image and template columns, each making its cell's view.
using DevExpress.Data;
using DevExpress.Utils;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.DataGrid
{
    public enum AutoFilterCondition
    {
        Default,
        Contains,
        StartsWith,
        Equals
    }

    public abstract class GridColumn : BindableObject
    {
        public static readonly BindableProperty FieldNameProperty = BindableProperty.Create(nameof(FieldName), typeof(string), typeof(GridColumn), null, propertyChanged: OnColumnChanged);
        public static readonly BindableProperty CaptionProperty = BindableProperty.Create(nameof(Caption), typeof(string), typeof(GridColumn), null, propertyChanged: OnColumnChanged);
        /// <summary>
        /// Width and MinWidth are only stored: a cell here takes its natural width, while the
        /// library's grid sizes each column by them.
        /// </summary>
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(GridColumn), -1d);
        public static readonly BindableProperty MinWidthProperty = BindableProperty.Create(nameof(MinWidth), typeof(double), typeof(GridColumn), 0d);
        public static readonly BindableProperty HorizontalContentAlignmentProperty = BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(GridColumn), TextAlignment.Start, propertyChanged: OnColumnChanged);
        public static readonly BindableProperty VerticalContentAlignmentProperty = BindableProperty.Create(nameof(VerticalContentAlignment), typeof(TextAlignment), typeof(GridColumn), TextAlignment.Center, propertyChanged: OnColumnChanged);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(GridColumn), false);
        /// <summary>
        /// AllowSort is only stored, as this stub never sorts rows; the library's grid sorts by a
        /// column when its header is tapped.
        /// </summary>
        public static readonly BindableProperty AllowSortProperty = BindableProperty.Create(nameof(AllowSort), typeof(DefaultBoolean), typeof(GridColumn), DefaultBoolean.Default);
        public static readonly BindableProperty IsGroupedProperty = BindableProperty.Create(nameof(IsGrouped), typeof(bool), typeof(GridColumn), false, propertyChanged: OnColumnChanged);
        public static readonly BindableProperty GroupIntervalProperty = BindableProperty.Create(nameof(GroupInterval), typeof(ColumnGroupInterval), typeof(GridColumn), ColumnGroupInterval.Default, propertyChanged: OnColumnChanged);
        public static readonly BindableProperty AutoFilterConditionProperty = BindableProperty.Create(nameof(AutoFilterCondition), typeof(AutoFilterCondition), typeof(GridColumn), AutoFilterCondition.Default);
        public static readonly BindableProperty ShowFilterIconProperty = BindableProperty.Create(nameof(ShowFilterIcon), typeof(bool), typeof(GridColumn), true);

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }
        public TextAlignment HorizontalContentAlignment { get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
        public TextAlignment VerticalContentAlignment { get => (TextAlignment)GetValue(VerticalContentAlignmentProperty); set => SetValue(VerticalContentAlignmentProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public DefaultBoolean AllowSort { get => (DefaultBoolean)GetValue(AllowSortProperty); set => SetValue(AllowSortProperty, value); }
        public bool IsGrouped { get => (bool)GetValue(IsGroupedProperty); set => SetValue(IsGroupedProperty, value); }
        public ColumnGroupInterval GroupInterval { get => (ColumnGroupInterval)GetValue(GroupIntervalProperty); set => SetValue(GroupIntervalProperty, value); }
        public AutoFilterCondition AutoFilterCondition { get => (AutoFilterCondition)GetValue(AutoFilterConditionProperty); set => SetValue(AutoFilterConditionProperty, value); }
        public bool ShowFilterIcon { get => (bool)GetValue(ShowFilterIconProperty); set => SetValue(ShowFilterIconProperty, value); }

        internal DataGridView Owner { get; set; }

        /// <summary>The cell's text, as GetCellDisplayText gives it.</summary>
        internal virtual string GetDisplayText(object value)
        {
            return Core.Internal.MemberPath.Format(value, null);
        }

        /// <summary>The view of one cell.</summary>
        internal virtual View CreateCellView(CellData cell, CellStyle style)
        {
            var label = new Label
            {
                Text = cell.DisplayText,
                HorizontalTextAlignment = HorizontalContentAlignment,
                VerticalTextAlignment = VerticalContentAlignment
            };
            style?.Apply(label);
            return label;
        }

        static void OnColumnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((GridColumn)bindable).Owner?.Refresh();
        }
    }

    public class TextColumn : GridColumn
    {
    }

    public class NumberColumn : GridColumn
    {
    }

    public class ImageColumn : GridColumn
    {
        internal override View CreateCellView(CellData cell, CellStyle style)
        {
            var image = new Image();
            if (cell.Value is ImageSource source)
                image.Source = source;
            else if (cell.Value is string file && !string.IsNullOrEmpty(file))
                image.Source = ImageSource.FromFile(file);
            return image;
        }
    }

    public class TemplateColumn : GridColumn
    {
        public static readonly BindableProperty DisplayTemplateProperty = BindableProperty.Create(nameof(DisplayTemplate), typeof(DataTemplate), typeof(TemplateColumn), null);
        public static readonly BindableProperty FilterDisplayTemplateProperty = BindableProperty.Create(nameof(FilterDisplayTemplate), typeof(DataTemplate), typeof(TemplateColumn), null);
        public static readonly BindableProperty HeaderContentTemplateProperty = BindableProperty.Create(nameof(HeaderContentTemplate), typeof(DataTemplate), typeof(TemplateColumn), null);

        public DataTemplate DisplayTemplate { get => (DataTemplate)GetValue(DisplayTemplateProperty); set => SetValue(DisplayTemplateProperty, value); }
        public DataTemplate FilterDisplayTemplate { get => (DataTemplate)GetValue(FilterDisplayTemplateProperty); set => SetValue(FilterDisplayTemplateProperty, value); }
        public DataTemplate HeaderContentTemplate { get => (DataTemplate)GetValue(HeaderContentTemplateProperty); set => SetValue(HeaderContentTemplateProperty, value); }

        internal override View CreateCellView(CellData cell, CellStyle style)
        {
            if (DisplayTemplate == null)
                return base.CreateCellView(cell, style);
            var template = DisplayTemplate is DataTemplateSelector selector ? selector.SelectTemplate(cell, null) : DisplayTemplate;
            var view = template.CreateContent() as View ?? base.CreateCellView(cell, style);
            view.BindingContext = cell;
            return view;
        }
    }

    /// <summary>What a template cell is bound to: the row's item and the column's value in it.</summary>
    public class CellData
    {
        internal CellData(object item, GridColumn column, object value)
        {
            Item = item;
            Value = value;
            DisplayText = column?.GetDisplayText(value) ?? string.Empty;
        }

        public object Item { get; }

        public object Value { get; }

        internal string DisplayText { get; }
    }

    /// <summary>What a group caption is bound to: the grouped column and the group's value.</summary>
    public class GroupRowData
    {
        internal GroupRowData(GridColumn column, object value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        public object Value { get; }

        internal string DisplayText { get; }
    }
}
