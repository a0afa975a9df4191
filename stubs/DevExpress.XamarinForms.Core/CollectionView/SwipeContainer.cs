// Stand-in for DevExpress.XamarinForms (not served here).
// SwipeContainer and SwipeItem: a list row (ItemView) with the actions its user reveals by swiping
// it, shown after the row as buttons; tapping one runs its Command with CommandParameter.
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.CollectionView
{
    public class SwipeContainer : ContentView
    {
        public static readonly BindableProperty ItemViewProperty = BindableProperty.Create(nameof(ItemView), typeof(View), typeof(SwipeContainer), null, propertyChanged: OnItemViewChanged);

        readonly ContentView itemHost = new ContentView();
        readonly StackLayout endItemsLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };

        public SwipeContainer()
        {
            var endItems = new ObservableCollection<SwipeItemBase>();
            endItems.CollectionChanged += (sender, e) => UpdateEndItems();
            EndSwipeItems = endItems;
            // The stub places the action buttons under the row and keeps them in view, whereas the
            // real SwipeContainer keeps them hidden until the row is swiped.
            Content = new StackLayout { Spacing = 0, Children = { itemHost, endItemsLayout } };
        }

        public View ItemView { get => (View)GetValue(ItemViewProperty); set => SetValue(ItemViewProperty, value); }

        /// <summary>The actions revealed by swiping the row toward its start.</summary>
        public ObservableCollection<SwipeItemBase> EndSwipeItems { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in EndSwipeItems)
                SetInheritedBindingContext(item, BindingContext);
        }

        void UpdateEndItems()
        {
            endItemsLayout.Children.Clear();
            foreach (var item in EndSwipeItems)
            {
                item.Parent = this;
                var button = new Button();
                button.SetBinding(Button.TextProperty, new Binding(nameof(SwipeItem.Caption), source: item));
                button.SetBinding(BackgroundColorProperty, new Binding(nameof(SwipeItemBase.BackgroundColor), source: item));
                button.SetBinding(Button.TextColorProperty, new Binding(nameof(SwipeItem.FontColor), source: item));
                var swiped = item;
                button.Clicked += (sender, e) => swiped.Invoke();
                endItemsLayout.Children.Add(button);
            }
        }

        static void OnItemViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SwipeContainer)bindable).itemHost.Content = (View)newValue;
        }
    }

    public abstract class SwipeItemBase : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeItemBase), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SwipeItemBase), null);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SwipeItemBase), Color.Default);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

        /// <summary>What tapping the revealed action does: its command runs with its parameter.</summary>
        public void Invoke()
        {
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }
    }

    public class SwipeItem : SwipeItemBase
    {
        public static readonly BindableProperty CaptionProperty = BindableProperty.Create(nameof(Caption), typeof(string), typeof(SwipeItem), null);
        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(SwipeItem), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SwipeItem), -1d);

        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }
}
