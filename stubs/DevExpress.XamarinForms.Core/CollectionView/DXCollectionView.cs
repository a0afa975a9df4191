// Stand-in for DevExpress.XamarinForms (not served here).
// DXCollectionView: one view per ItemsSource item, built from ItemTemplate and bound to the item
// (rebuilt when the collection changes); reaching the end runs LoadMoreCommand while
// IsLoadMoreEnabled. IsRefreshing is kept two-way.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.CollectionView
{
    public class DXCollectionView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(DXCollectionView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(DXCollectionView), null, propertyChanged: OnTemplateChanged);
        public static readonly BindableProperty IsLoadMoreEnabledProperty = BindableProperty.Create(nameof(IsLoadMoreEnabled), typeof(bool), typeof(DXCollectionView), false);
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(DXCollectionView), null);
        /// <summary>
        /// The stub only stores IsRefreshing and IndicatorColor: it has no pull-to-refresh gesture
        /// or indicator, whereas the real control shows one while refreshing.
        /// </summary>
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(DXCollectionView), false, BindingMode.TwoWay);
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(DXCollectionView), Color.Default);

        readonly StackLayout itemsLayout = new StackLayout();

        public DXCollectionView()
        {
            Content = itemsLayout;
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public bool IsLoadMoreEnabled { get => (bool)GetValue(IsLoadMoreEnabledProperty); set => SetValue(IsLoadMoreEnabledProperty, value); }
        public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }

        IList<object> Items => ItemsSource is IEnumerable source ? source.Cast<object>().ToList() : new List<object>();

        /// <summary>What scrolling to the end does: more items are asked for while load-more is on.</summary>
        public void LoadMore()
        {
            // Nothing in this stub calls LoadMore when the list scrolls, while the real
            // DXCollectionView runs LoadMoreCommand itself on reaching the end of the list.
            if (IsLoadMoreEnabled && LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                LoadMoreCommand.Execute(null);
        }

        /// <summary>
        /// The stub creates every item's view at once and rebuilds the whole list on each change,
        /// with no scrolling or virtualization, unlike the real control, which scrolls and creates
        /// views only for the rows in sight.
        /// </summary>
        void Refresh()
        {
            itemsLayout.Children.Clear();
            if (ItemTemplate == null)
                return;
            foreach (var item in Items)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var view = template.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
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
