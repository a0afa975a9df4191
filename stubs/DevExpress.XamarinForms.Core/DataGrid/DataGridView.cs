// Stand-in for DevExpress.XamarinForms (not served here).
// DataGridView: a header row of captions and one row per ItemsSource item, grouped by the grouped
// column under a caption from GroupCaptionTemplate. A double tap on a cell raises DoubleTap with the
// item, the row handle and the column's field name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DevExpress.Data;
using DevExpress.XamarinForms.Core.Internal;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.DataGrid
{
    /// <summary>
    /// Builds every row as plain views stacked in a StackLayout that sits in no ScrollView, and
    /// rebuilds all of them after each change of items, columns or styles. Rows past the visible
    /// area therefore cannot be scrolled into view, unlike the DevExpress DataGridView, which
    /// scrolls its rows.
    /// </summary>
    [ContentProperty(nameof(Columns))]
    public class DataGridView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(DataGridView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty GroupCaptionTemplateProperty = BindableProperty.Create(nameof(GroupCaptionTemplate), typeof(DataTemplate), typeof(DataGridView), null, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty CellStyleProperty = BindableProperty.Create(nameof(CellStyle), typeof(CellStyle), typeof(DataGridView), null, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty ColumnHeaderStyleProperty = BindableProperty.Create(nameof(ColumnHeaderStyle), typeof(ColumnHeaderStyle), typeof(DataGridView), null, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty ColumnHeaderHeightProperty = BindableProperty.Create(nameof(ColumnHeaderHeight), typeof(double), typeof(DataGridView), -1d);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(double), typeof(DataGridView), -1d);
        /// <summary>
        /// ShowAutoFilterRow is stored but never read here, so no auto filter row appears when it
        /// is true, unlike DevExpress, which then shows a row for filtering the columns.
        /// </summary>
        public static readonly BindableProperty ShowAutoFilterRowProperty = BindableProperty.Create(nameof(ShowAutoFilterRow), typeof(bool), typeof(DataGridView), false);
        public static readonly BindableProperty ShowFilterIconProperty = BindableProperty.Create(nameof(ShowFilterIcon), typeof(bool), typeof(DataGridView), false);
        public static readonly BindableProperty AllowInitiallySelectedRowProperty = BindableProperty.Create(nameof(AllowInitiallySelectedRow), typeof(bool), typeof(DataGridView), true);

        readonly StackLayout rows = new StackLayout { Spacing = 0 };
        readonly List<object> items = new List<object>();

        public DataGridView()
        {
            var columns = new ObservableCollection<GridColumn>();
            columns.CollectionChanged += (sender, e) =>
            {
                foreach (var column in columns)
                {
                    column.Owner = this;
                    SetInheritedBindingContext(column, BindingContext);
                }
                Refresh();
            };
            Columns = columns;
            Content = rows;
        }

        public IList<GridColumn> Columns { get; }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate GroupCaptionTemplate { get => (DataTemplate)GetValue(GroupCaptionTemplateProperty); set => SetValue(GroupCaptionTemplateProperty, value); }
        public CellStyle CellStyle { get => (CellStyle)GetValue(CellStyleProperty); set => SetValue(CellStyleProperty, value); }
        public ColumnHeaderStyle ColumnHeaderStyle { get => (ColumnHeaderStyle)GetValue(ColumnHeaderStyleProperty); set => SetValue(ColumnHeaderStyleProperty, value); }
        public double ColumnHeaderHeight { get => (double)GetValue(ColumnHeaderHeightProperty); set => SetValue(ColumnHeaderHeightProperty, value); }
        public double RowHeight { get => (double)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool ShowAutoFilterRow { get => (bool)GetValue(ShowAutoFilterRowProperty); set => SetValue(ShowAutoFilterRowProperty, value); }
        public bool ShowFilterIcon { get => (bool)GetValue(ShowFilterIconProperty); set => SetValue(ShowFilterIconProperty, value); }
        public bool AllowInitiallySelectedRow { get => (bool)GetValue(AllowInitiallySelectedRowProperty); set => SetValue(AllowInitiallySelectedRowProperty, value); }

        public event EventHandler<DataGridGestureEventArgs> DoubleTap;

        /// <summary>The item of a row (its handle is its index among the rows), or null.</summary>
        object GetItem(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < items.Count ? items[rowHandle] : null;
        }

        public string GetCellDisplayText(int rowHandle, string fieldName)
        {
            var item = GetItem(rowHandle);
            if (item == null)
                return null;
            var column = Columns.FirstOrDefault(c => c.FieldName == fieldName);
            var value = MemberPath.GetValue(item, fieldName);
            return column != null ? column.GetDisplayText(value) : MemberPath.Format(value, null);
        }

        /// <summary>What a double tap on a cell does: DoubleTap is raised.</summary>
        public void DoubleTapCell(int rowHandle, string fieldName)
        {
            var item = GetItem(rowHandle);
            if (item == null)
                return;
            DoubleTap?.Invoke(this, new DataGridGestureEventArgs(item, rowHandle, fieldName));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns)
                SetInheritedBindingContext(column, BindingContext);
            foreach (var style in new BindableObject[] { CellStyle, ColumnHeaderStyle })
            {
                if (style != null)
                    SetInheritedBindingContext(style, BindingContext);
            }
        }

        /// <summary>Builds the rows again from the items and the columns.</summary>
        internal void Refresh()
        {
            items.Clear();
            if (ItemsSource is IEnumerable source)
                items.AddRange(source.Cast<object>());

            rows.Children.Clear();
            var shownColumns = Columns.Where(c => !c.IsGrouped).ToList();
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            if (ColumnHeaderHeight > 0)
                header.HeightRequest = ColumnHeaderHeight;
            foreach (var column in shownColumns)
            {
                var caption = new Label { HorizontalTextAlignment = column.HorizontalContentAlignment };
                caption.SetBinding(Label.TextProperty, new Binding(nameof(GridColumn.Caption), source: column));
                ColumnHeaderStyle?.Apply(caption);
                header.Children.Add(caption);
            }
            rows.Children.Add(header);

            var groupColumn = Columns.FirstOrDefault(c => c.IsGrouped);
            var handles = Enumerable.Range(0, items.Count);
            if (groupColumn == null)
            {
                foreach (var handle in handles)
                    rows.Children.Add(CreateRow(handle, shownColumns));
                return;
            }
            // GroupBy keeps groups in the order their first item appears in ItemsSource and rows
            // in source order within each group. DevExpress instead sorts the rows by the grouped
            // column when it groups.
            foreach (var group in handles.GroupBy(handle => GroupKey(groupColumn, items[handle])))
            {
                var value = MemberPath.GetValue(items[group.First()], groupColumn.FieldName);
                rows.Children.Add(CreateGroupCaption(new GroupRowData(groupColumn, value, group.Key)));
                foreach (var handle in group)
                    rows.Children.Add(CreateRow(handle, shownColumns));
            }
        }

        static string GroupKey(GridColumn column, object item)
        {
            var value = MemberPath.GetValue(item, column.FieldName);
            return column.GroupInterval == ColumnGroupInterval.Value ? value?.ToString() ?? string.Empty : column.GetDisplayText(value);
        }

        View CreateGroupCaption(GroupRowData group)
        {
            View caption = null;
            if (GroupCaptionTemplate != null)
            {
                var template = GroupCaptionTemplate is DataTemplateSelector selector ? selector.SelectTemplate(group, this) : GroupCaptionTemplate;
                caption = template.CreateContent() as View;
            }
            if (caption == null)
                caption = new Label { Text = group.DisplayText, FontAttributes = FontAttributes.Bold };
            caption.BindingContext = group;
            return caption;
        }

        View CreateRow(int handle, IList<GridColumn> columns)
        {
            var item = items[handle];
            // A row is bound to its item, as the cells' values come from it.
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, BindingContext = item };
            if (RowHeight > 0)
                row.HeightRequest = RowHeight;
            foreach (var column in columns)
            {
                var cell = new CellData(item, column, MemberPath.GetValue(item, column.FieldName));
                var view = column.CreateCellView(cell, CellStyle);
                var fieldName = column.FieldName;
                view.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 2, Command = new Command(() => DoubleTapCell(handle, fieldName)) });
                row.Children.Add(view);
            }
            return row;
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var grid = (DataGridView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= grid.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += grid.OnCollectionChanged;
            grid.Refresh();
        }

        static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var grid = (DataGridView)bindable;
            if (newValue is BindableObject style && !(newValue is DataTemplate))
                SetInheritedBindingContext(style, grid.BindingContext);
            grid.Refresh();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }
    }

    public class DataGridGestureEventArgs : EventArgs
    {
        public DataGridGestureEventArgs(object item, int rowHandle, string fieldName)
        {
            Item = item;
            RowHandle = rowHandle;
            FieldName = fieldName;
        }

        public object Item { get; }

        public int RowHandle { get; }

        public string FieldName { get; }
    }
}
