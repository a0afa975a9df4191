// Stand-in for DevExpress.XamarinForms (not served here).
// TabView and TabViewItem: a row of tab headers (tapping one selects it) and the selected item's
// content. The items are the TabViewItems written inside the TabView, or one per ItemsSource item
// built from ItemTemplate and ItemHeaderTemplate. SelectedItemIndex is kept two-way.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Navigation
{
    /// <summary>
    /// Places the header panel above the content, or below it only for Position.Bottom. Left and
    /// Right also put a horizontal header row on top, unlike DevExpress's TabView, which shows the
    /// headers in a column at that side.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class TabView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TabView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TabView), null, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty ItemHeaderTemplateProperty = BindableProperty.Create(nameof(ItemHeaderTemplate), typeof(DataTemplate), typeof(TabView), null, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty SelectedItemIndexProperty = BindableProperty.Create(nameof(SelectedItemIndex), typeof(int), typeof(TabView), 0, BindingMode.TwoWay, propertyChanged: OnSelectionChanged);
        public static readonly BindableProperty HeaderPanelPositionProperty = BindableProperty.Create(nameof(HeaderPanelPosition), typeof(Position), typeof(TabView), Position.Top, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty HeaderPanelBackgroundColorProperty = BindableProperty.Create(nameof(HeaderPanelBackgroundColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty HeaderPanelItemSpacingProperty = BindableProperty.Create(nameof(HeaderPanelItemSpacing), typeof(double), typeof(TabView), 0d, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty HeaderPanelShadowHeightProperty = BindableProperty.Create(nameof(HeaderPanelShadowHeight), typeof(double), typeof(TabView), 0d);
        public static readonly BindableProperty HeaderPanelShadowRadiusProperty = BindableProperty.Create(nameof(HeaderPanelShadowRadius), typeof(double), typeof(TabView), 0d);
        /// <summary>
        /// IsSelectedItemIndicatorVisible and SelectedItemIndicatorColor are never read, so no
        /// indicator is drawn under the selected header, unlike DevExpress, which draws one.
        /// </summary>
        public static readonly BindableProperty IsSelectedItemIndicatorVisibleProperty = BindableProperty.Create(nameof(IsSelectedItemIndicatorVisible), typeof(bool), typeof(TabView), true);
        public static readonly BindableProperty SelectedItemIndicatorColorProperty = BindableProperty.Create(nameof(SelectedItemIndicatorColor), typeof(Color), typeof(TabView), Color.Default);
        public static readonly BindableProperty ItemHeaderVisibleElementsProperty = BindableProperty.Create(nameof(ItemHeaderVisibleElements), typeof(HeaderElements), typeof(TabView), HeaderElements.Text | HeaderElements.Icon, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty ItemHeaderFontSizeProperty = BindableProperty.Create(nameof(ItemHeaderFontSize), typeof(double), typeof(TabView), -1d, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty ItemHeaderTextColorProperty = BindableProperty.Create(nameof(ItemHeaderTextColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: OnItemsChanged);
        /// <summary>
        /// ItemHeaderIconColor and SelectedItemHeaderIconColor are never read, so icons keep their
        /// own colours, unlike DevExpress, which tints the header icons with them.
        /// </summary>
        public static readonly BindableProperty ItemHeaderIconColorProperty = BindableProperty.Create(nameof(ItemHeaderIconColor), typeof(Color), typeof(TabView), Color.Default);
        public static readonly BindableProperty SelectedItemHeaderTextColorProperty = BindableProperty.Create(nameof(SelectedItemHeaderTextColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty SelectedItemHeaderIconColorProperty = BindableProperty.Create(nameof(SelectedItemHeaderIconColor), typeof(Color), typeof(TabView), Color.Default);
        public static readonly BindableProperty ItemHeaderPaddingProperty = BindableProperty.Create(nameof(ItemHeaderPadding), typeof(Thickness), typeof(TabView), default(Thickness), propertyChanged: OnItemsChanged);
        /// <summary>
        /// ItemHeaderWidth, ItemHeaderMinWidth and ItemHeaderMaxWidth are never read, so each
        /// header takes the size of its content, unlike DevExpress, which sizes headers by these
        /// values.
        /// </summary>
        public static readonly BindableProperty ItemHeaderWidthProperty = BindableProperty.Create(nameof(ItemHeaderWidth), typeof(TabItemLength), typeof(TabView), TabItemLength.Auto);
        public static readonly BindableProperty ItemHeaderMinWidthProperty = BindableProperty.Create(nameof(ItemHeaderMinWidth), typeof(double), typeof(TabView), 0d);
        public static readonly BindableProperty ItemHeaderMaxWidthProperty = BindableProperty.Create(nameof(ItemHeaderMaxWidth), typeof(double), typeof(TabView), double.PositiveInfinity);
        public static readonly BindableProperty ScrollAnimationEnabledProperty = BindableProperty.Create(nameof(ScrollAnimationEnabled), typeof(bool), typeof(TabView), true);
        /// <summary>
        /// SwipeEnabled is never read and no swipe gesture is attached, so only a tap on a header
        /// changes the tab. In DevExpress, swiping the content moves to the next tab when
        /// SwipeEnabled is true.
        /// </summary>
        public static readonly BindableProperty SwipeEnabledProperty = BindableProperty.Create(nameof(SwipeEnabled), typeof(bool), typeof(TabView), true);

        /// <summary>
        /// The header panel is a StackLayout in no ScrollView, so headers wider than the view
        /// cannot be scrolled to, and ScrollAnimationEnabled has no effect. DevExpress's header
        /// panel scrolls.
        /// </summary>
        readonly StackLayout headerPanel = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly ContentView selectedHost = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        readonly StackLayout root = new StackLayout { Spacing = 0 };
        readonly Dictionary<object, View> builtItems = new Dictionary<object, View>();

        public TabView()
        {
            var items = new ObservableCollection<TabViewItem>();
            items.CollectionChanged += (sender, e) => Update();
            Items = items;
            Content = root;
            Update();
        }

        /// <summary>The tab items written inside the TabView.</summary>
        public IList<TabViewItem> Items { get; }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate ItemHeaderTemplate { get => (DataTemplate)GetValue(ItemHeaderTemplateProperty); set => SetValue(ItemHeaderTemplateProperty, value); }
        public int SelectedItemIndex { get => (int)GetValue(SelectedItemIndexProperty); set => SetValue(SelectedItemIndexProperty, value); }
        public Position HeaderPanelPosition { get => (Position)GetValue(HeaderPanelPositionProperty); set => SetValue(HeaderPanelPositionProperty, value); }
        public Color HeaderPanelBackgroundColor { get => (Color)GetValue(HeaderPanelBackgroundColorProperty); set => SetValue(HeaderPanelBackgroundColorProperty, value); }
        public double HeaderPanelItemSpacing { get => (double)GetValue(HeaderPanelItemSpacingProperty); set => SetValue(HeaderPanelItemSpacingProperty, value); }
        public double HeaderPanelShadowHeight { get => (double)GetValue(HeaderPanelShadowHeightProperty); set => SetValue(HeaderPanelShadowHeightProperty, value); }
        public double HeaderPanelShadowRadius { get => (double)GetValue(HeaderPanelShadowRadiusProperty); set => SetValue(HeaderPanelShadowRadiusProperty, value); }
        public bool IsSelectedItemIndicatorVisible { get => (bool)GetValue(IsSelectedItemIndicatorVisibleProperty); set => SetValue(IsSelectedItemIndicatorVisibleProperty, value); }
        public Color SelectedItemIndicatorColor { get => (Color)GetValue(SelectedItemIndicatorColorProperty); set => SetValue(SelectedItemIndicatorColorProperty, value); }
        public HeaderElements ItemHeaderVisibleElements { get => (HeaderElements)GetValue(ItemHeaderVisibleElementsProperty); set => SetValue(ItemHeaderVisibleElementsProperty, value); }
        public double ItemHeaderFontSize { get => (double)GetValue(ItemHeaderFontSizeProperty); set => SetValue(ItemHeaderFontSizeProperty, value); }
        public Color ItemHeaderTextColor { get => (Color)GetValue(ItemHeaderTextColorProperty); set => SetValue(ItemHeaderTextColorProperty, value); }
        public Color ItemHeaderIconColor { get => (Color)GetValue(ItemHeaderIconColorProperty); set => SetValue(ItemHeaderIconColorProperty, value); }
        public Color SelectedItemHeaderTextColor { get => (Color)GetValue(SelectedItemHeaderTextColorProperty); set => SetValue(SelectedItemHeaderTextColorProperty, value); }
        public Color SelectedItemHeaderIconColor { get => (Color)GetValue(SelectedItemHeaderIconColorProperty); set => SetValue(SelectedItemHeaderIconColorProperty, value); }
        public Thickness ItemHeaderPadding { get => (Thickness)GetValue(ItemHeaderPaddingProperty); set => SetValue(ItemHeaderPaddingProperty, value); }
        public TabItemLength ItemHeaderWidth { get => (TabItemLength)GetValue(ItemHeaderWidthProperty); set => SetValue(ItemHeaderWidthProperty, value); }
        public double ItemHeaderMinWidth { get => (double)GetValue(ItemHeaderMinWidthProperty); set => SetValue(ItemHeaderMinWidthProperty, value); }
        public double ItemHeaderMaxWidth { get => (double)GetValue(ItemHeaderMaxWidthProperty); set => SetValue(ItemHeaderMaxWidthProperty, value); }
        public bool ScrollAnimationEnabled { get => (bool)GetValue(ScrollAnimationEnabledProperty); set => SetValue(ScrollAnimationEnabledProperty, value); }
        public bool SwipeEnabled { get => (bool)GetValue(SwipeEnabledProperty); set => SetValue(SwipeEnabledProperty, value); }

        /// <summary>The tabs: the ItemsSource items when there is an ItemsSource, else the TabViewItems.</summary>
        IList<object> Tabs => ItemsSource != null ? ItemsSource.Cast<object>().ToList() : Items.Cast<object>().ToList();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in Items)
            {
                if (item.Parent == null)
                    SetInheritedBindingContext(item, BindingContext);
            }
        }

        void Update()
        {
            var tabs = Tabs;
            foreach (var stale in builtItems.Keys.Where(key => !tabs.Contains(key)).ToList())
                builtItems.Remove(stale);

            headerPanel.Children.Clear();
            headerPanel.Spacing = HeaderPanelItemSpacing;
            headerPanel.BackgroundColor = HeaderPanelBackgroundColor;
            for (var index = 0; index < tabs.Count; index++)
                headerPanel.Children.Add(CreateHeader(tabs[index], index, index == SelectedItemIndex));

            var selected = SelectedItemIndex >= 0 && SelectedItemIndex < tabs.Count ? GetContent(tabs[SelectedItemIndex]) : null;
            if (selectedHost.Content != selected)
                selectedHost.Content = selected;
            foreach (var item in Items)
            {
                if (item.Parent == null)
                    SetInheritedBindingContext(item, BindingContext);
            }

            root.Children.Clear();
            if (HeaderPanelPosition == Position.Bottom)
            {
                root.Children.Add(selectedHost);
                root.Children.Add(headerPanel);
            }
            else
            {
                root.Children.Add(headerPanel);
                root.Children.Add(selectedHost);
            }
        }

        View CreateHeader(object tab, int index, bool selected)
        {
            View header;
            if (tab is TabViewItem item)
            {
                var elements = ItemHeaderVisibleElements;
                var layout = new StackLayout { Spacing = 0, Padding = ItemHeaderPadding };
                if (elements.HasFlag(HeaderElements.Icon))
                {
                    var icon = new Image();
                    icon.SetBinding(Image.SourceProperty, new Binding(nameof(TabViewItem.HeaderIcon), source: item));
                    layout.Children.Add(icon);
                }
                if (elements.HasFlag(HeaderElements.Text))
                {
                    var label = new Label { TextColor = selected ? SelectedItemHeaderTextColor : ItemHeaderTextColor };
                    label.SetBinding(Label.TextProperty, new Binding(nameof(TabViewItem.HeaderText), source: item));
                    if (ItemHeaderFontSize > 0)
                        label.FontSize = ItemHeaderFontSize;
                    if (selected)
                        label.FontAttributes = FontAttributes.Bold;
                    layout.Children.Add(label);
                }
                header = layout;
            }
            else if (ItemHeaderTemplate != null)
            {
                var template = ItemHeaderTemplate is DataTemplateSelector selector ? selector.SelectTemplate(tab, this) : ItemHeaderTemplate;
                header = template.CreateContent() as View ?? new Label { Text = tab?.ToString() };
                header.BindingContext = tab;
            }
            else
            {
                header = new Label { Text = tab?.ToString(), FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None };
                header.BindingContext = tab;
            }
            var tapped = index;
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedItemIndex = tapped) });
            return header;
        }

        View GetContent(object tab)
        {
            if (tab is TabViewItem item)
                return item;
            if (tab == null || ItemTemplate == null)
                return null;
            if (!builtItems.TryGetValue(tab, out var view))
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(tab, this) : ItemTemplate;
                view = template.CreateContent() as View;
                if (view != null)
                    view.BindingContext = tab;
                builtItems[tab] = view;
            }
            return view;
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (TabView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= tabView.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += tabView.OnCollectionChanged;
            tabView.Update();
        }

        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TabView)bindable).Update();
        }

        static void OnSelectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TabView)bindable).Update();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Update();
        }
    }

    public class TabViewItem : ContentView
    {
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(TabViewItem), null);
        public static readonly BindableProperty HeaderIconProperty = BindableProperty.Create(nameof(HeaderIcon), typeof(ImageSource), typeof(TabViewItem), null);

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public ImageSource HeaderIcon { get => (ImageSource)GetValue(HeaderIconProperty); set => SetValue(HeaderIconProperty, value); }
    }
}
