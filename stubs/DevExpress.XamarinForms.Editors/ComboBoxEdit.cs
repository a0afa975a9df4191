// Stand-in for DevExpress.XamarinForms (not served here).
// ComboBoxEdit: keeps SelectedItem and SelectedIndex two-way over ItemsSource and shows the
// selected item's text (or its SelectedItemTemplate); the user picks an item by setting
// SelectedItem (or SelectedIndex).
using System.Collections;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public class ComboBoxEdit : ItemsEditBase
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ComboBoxEdit), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(ComboBoxEdit), -1, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);
        public static readonly BindableProperty ApplyItemTemplateToSelectedItemProperty = BindableProperty.Create(nameof(ApplyItemTemplateToSelectedItem), typeof(bool), typeof(ComboBoxEdit), false, propertyChanged: OnTemplateChanged);
        public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(ComboBoxEdit), null, propertyChanged: OnTemplateChanged);
        /// <summary>
        /// IsFilterEnabled and FilterMode are never read in this stub, which builds no drop-down
        /// list to filter; in DevExpress they let typed text narrow the list's items.
        /// </summary>
        public static readonly BindableProperty IsFilterEnabledProperty = BindableProperty.Create(nameof(IsFilterEnabled), typeof(bool), typeof(ComboBoxEdit), false);
        public static readonly BindableProperty FilterModeProperty = BindableProperty.Create(nameof(FilterMode), typeof(FilterMode), typeof(ComboBoxEdit), FilterMode.StartsWith);
        /// <summary>
        /// IsDropDownIconVisible is ignored here: no drop-down icon or item list is built and a tap
        /// opens nothing, whereas DevExpress shows an icon and opens the list for the user to pick
        /// from.
        /// </summary>
        public static readonly BindableProperty IsDropDownIconVisibleProperty = BindableProperty.Create(nameof(IsDropDownIconVisible), typeof(bool), typeof(ComboBoxEdit), true);

        readonly Label valueLabel = new Label();
        readonly ContentView valueHost = new ContentView();
        bool syncing;

        public ComboBoxEdit()
        {
            valueHost.Content = valueLabel;
            SetValueView(valueHost);
        }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool ApplyItemTemplateToSelectedItem { get => (bool)GetValue(ApplyItemTemplateToSelectedItemProperty); set => SetValue(ApplyItemTemplateToSelectedItemProperty, value); }
        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }
        public bool IsFilterEnabled { get => (bool)GetValue(IsFilterEnabledProperty); set => SetValue(IsFilterEnabledProperty, value); }
        public FilterMode FilterMode { get => (FilterMode)GetValue(FilterModeProperty); set => SetValue(FilterModeProperty, value); }
        public bool IsDropDownIconVisible { get => (bool)GetValue(IsDropDownIconVisibleProperty); set => SetValue(IsDropDownIconVisibleProperty, value); }

        public override string DisplayText => SelectedItem == null ? string.Empty : GetItemDisplayText(SelectedItem);

        protected override void ClearValue()
        {
            SelectedItem = null;
        }

        protected override void OnItemsChanged()
        {
            SyncIndex();
            base.OnItemsChanged();
        }

        protected override void OnDisplayTextChanged()
        {
            valueLabel.Text = DisplayText;
            var selectedTemplate = SelectedItemTemplate ?? (ApplyItemTemplateToSelectedItem ? ItemTemplate : null);
            if (selectedTemplate != null && SelectedItem != null)
            {
                var template = selectedTemplate is DataTemplateSelector selector ? selector.SelectTemplate(SelectedItem, this) : selectedTemplate;
                if (template.CreateContent() is View view)
                {
                    view.BindingContext = SelectedItem;
                    valueHost.Content = view;
                }
            }
            else if (valueHost.Content != valueLabel)
            {
                valueHost.Content = valueLabel;
            }
            base.OnDisplayTextChanged();
        }

        void SyncIndex()
        {
            if (syncing)
                return;
            syncing = true;
            try
            {
                SelectedIndex = IndexOf(ItemsSource, SelectedItem);
            }
            finally
            {
                syncing = false;
            }
        }

        static int IndexOf(IEnumerable items, object item)
        {
            if (items == null || item == null)
                return -1;
            var index = 0;
            foreach (var current in items)
            {
                if (Equals(current, item))
                    return index;
                index++;
            }
            return -1;
        }

        static object ItemAt(IEnumerable items, int index)
        {
            if (items == null || index < 0)
                return null;
            foreach (var current in items)
            {
                if (index-- == 0)
                    return current;
            }
            return null;
        }

        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var edit = (ComboBoxEdit)bindable;
            edit.SyncIndex();
            edit.OnDisplayTextChanged();
        }

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var edit = (ComboBoxEdit)bindable;
            if (edit.syncing)
                return;
            edit.syncing = true;
            try
            {
                edit.SelectedItem = ItemAt(edit.ItemsSource, (int)newValue);
            }
            finally
            {
                edit.syncing = false;
            }
        }

        static void OnTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ComboBoxEdit)bindable).OnDisplayTextChanged();
        }
    }
}
