// Stand-in for DevExpress.XamarinForms (not served here).
// ItemsEditBase: the list editors' items (ItemsSource, DisplayMember, ItemTemplate) and the text
// an item shows.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;
using DevExpress.XamarinForms.Core.Internal;

namespace DevExpress.XamarinForms.Editors
{
    public abstract class ItemsEditBase : EditBase
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsEditBase), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty DisplayMemberProperty = BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(ItemsEditBase), null, propertyChanged: OnItemsChanged);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsEditBase), null, propertyChanged: OnItemsChanged);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        /// <summary>The text an item shows: its DisplayMember, else the item itself.</summary>
        public string GetItemDisplayText(object item)
        {
            return MemberPath.GetText(item, DisplayMember);
        }

        /// <summary>Called when the items, or the way they show, change.</summary>
        protected virtual void OnItemsChanged()
        {
            OnDisplayTextChanged();
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var edit = (ItemsEditBase)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= edit.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += edit.OnCollectionChanged;
            edit.OnItemsChanged();
        }

        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ItemsEditBase)bindable).OnItemsChanged();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsChanged();
        }
    }
}
