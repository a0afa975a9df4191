// Stand-in for DevExpress.XamarinForms (not served here).
// DXCollectionView: one view per ItemsSource item, built from ItemTemplate and bound to the item
// (rebuilt when the collection changes). Tapping an item selects it as SelectionMode allows;
// reaching the end runs LoadMoreCommand while IsLoadMoreEnabled; pulling sets IsRefreshing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.CollectionView
{
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public class DXCollectionView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(DXCollectionView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(DXCollectionView), null, propertyChanged: OnTemplateChanged);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(DXCollectionView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(DXCollectionView), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsLoadMoreEnabledProperty = BindableProperty.Create(nameof(IsLoadMoreEnabled), typeof(bool), typeof(DXCollectionView), false);
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(DXCollectionView), null);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(DXCollectionView), false, BindingMode.TwoWay);
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(DXCollectionView), Color.Default);

        readonly StackLayout itemsLayout = new StackLayout();

        public DXCollectionView()
        {
            Content = itemsLayout;
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsLoadMoreEnabled { get => (bool)GetValue(IsLoadMoreEnabledProperty); set => SetValue(IsLoadMoreEnabledProperty, value); }
        public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }

        /// <summary>The items selected in Multiple mode.</summary>
        public IList<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>The items as shown, in order.</summary>
        public IList<object> Items => ItemsSource is IEnumerable source ? source.Cast<object>().ToList() : new List<object>();

        /// <summary>What tapping the item at the index does: it is selected as SelectionMode allows.</summary>
        public void TapItem(int index)
        {
            var items = Items;
            if (index < 0 || index >= items.Count)
                return;
            var item = items[index];
            if (SelectionMode == SelectionMode.Single)
            {
                SelectedItem = item;
            }
            else if (SelectionMode == SelectionMode.Multiple)
            {
                if (!SelectedItems.Remove(item))
                    SelectedItems.Add(item);
                SelectedItem = item;
            }
        }

        /// <summary>What scrolling to the end does: more items are asked for while load-more is on.</summary>
        public void LoadMore()
        {
            if (IsLoadMoreEnabled && LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                LoadMoreCommand.Execute(null);
        }

        void Refresh()
        {
            itemsLayout.Children.Clear();
            if (ItemTemplate == null)
                return;
            var index = 0;
            foreach (var item in Items)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var view = template.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                var tapped = index++;
                view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => TapItem(tapped)) });
                itemsLayout.Children.Add(view);
            }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (DXCollectionView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= view.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += view.OnCollectionChanged;
            view.Refresh();
        }

        static void OnTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DXCollectionView)bindable).Refresh();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }
    }
}
