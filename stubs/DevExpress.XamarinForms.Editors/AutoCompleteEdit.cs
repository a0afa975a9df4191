// Stand-in for DevExpress.XamarinForms (not served here).
// AutoCompleteEdit: an entry whose Text is kept two-way, with the matching suggestions listed under
// it; tapping a suggestion puts its text in the entry.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    /// <summary>
    /// Suggestions appear here as rows stacked under the entry inside the edit itself, unlike
    /// DevExpress, which lists them in a drop-down over the page.
    /// </summary>
    public class AutoCompleteEdit : ItemsEditBase
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoCompleteEdit), null, BindingMode.TwoWay, propertyChanged: OnTextChanged);
        /// <summary>
        /// SubmitIconVisibility is stored but never read in this stub, so no submit icon ever
        /// shows, whereas in DevExpress it decides whether that icon shows.
        /// </summary>
        public static readonly BindableProperty SubmitIconVisibilityProperty = BindableProperty.Create(nameof(SubmitIconVisibility), typeof(IconVisibility), typeof(AutoCompleteEdit), IconVisibility.Auto);
        public static readonly BindableProperty ItemsSourceProviderProperty = BindableProperty.Create(nameof(ItemsSourceProvider), typeof(FilteredItemsSourceProvider), typeof(AutoCompleteEdit), null, propertyChanged: OnProviderChanged);

        readonly Entry entry = new Entry();
        readonly StackLayout suggestions = new StackLayout { IsVisible = false };
        INotifyCollectionChanged observedSource;

        public AutoCompleteEdit()
        {
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(InputView.IsReadOnlyProperty, new Binding(nameof(IsReadOnly), source: this));
            SetValueView(new StackLayout { Spacing = 0, Children = { entry, suggestions } });
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public IconVisibility SubmitIconVisibility { get => (IconVisibility)GetValue(SubmitIconVisibilityProperty); set => SetValue(SubmitIconVisibilityProperty, value); }
        public FilteredItemsSourceProvider ItemsSourceProvider { get => (FilteredItemsSourceProvider)GetValue(ItemsSourceProviderProperty); set => SetValue(ItemsSourceProviderProperty, value); }

        public override string DisplayText => Text ?? string.Empty;

        /// <summary>What tapping a suggestion does: its text fills the entry.</summary>
        public void SelectSuggestion(object item)
        {
            Text = GetItemDisplayText(item);
        }

        protected override void ClearValue()
        {
            Text = string.Empty;
        }

        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            ShowSuggestions();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ItemsSourceProvider != null)
                SetInheritedBindingContext(ItemsSourceProvider, BindingContext);
        }

        void ShowSuggestions()
        {
            suggestions.Children.Clear();
            var provider = ItemsSourceProvider;
            var text = Text;
            var items = provider != null
                ? provider.GetSuggestions(text, DisplayMember)
                : new FilteredItemsSourceProvider { ItemsSource = ItemsSource }.GetSuggestions(text, DisplayMember);
            foreach (var item in items)
            {
                if (string.Equals(GetItemDisplayText(item), text, StringComparison.CurrentCulture))
                {
                    suggestions.Children.Clear();
                    break;
                }
                View row = null;
                if (ItemTemplate != null)
                {
                    var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                    row = template.CreateContent() as View;
                }
                if (row == null)
                    row = new Label { Text = GetItemDisplayText(item) };
                row.BindingContext = item;
                var chosen = item;
                row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectSuggestion(chosen)) });
                suggestions.Children.Add(row);
            }
            suggestions.IsVisible = suggestions.Children.Count > 0;
        }

        void ObserveSource()
        {
            if (observedSource != null)
                observedSource.CollectionChanged -= OnSourceCollectionChanged;
            observedSource = ItemsSourceProvider?.Source as INotifyCollectionChanged;
            if (observedSource != null)
                observedSource.CollectionChanged += OnSourceCollectionChanged;
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowSuggestions();
        }

        void OnProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ObserveSource();
            ShowSuggestions();
        }

        static void OnProviderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var edit = (AutoCompleteEdit)bindable;
            if (oldValue is FilteredItemsSourceProvider oldProvider)
                oldProvider.PropertyChanged -= edit.OnProviderPropertyChanged;
            if (newValue is FilteredItemsSourceProvider newProvider)
            {
                newProvider.PropertyChanged += edit.OnProviderPropertyChanged;
                SetInheritedBindingContext(newProvider, edit.BindingContext);
            }
            edit.ObserveSource();
            edit.ShowSuggestions();
        }

        static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var edit = (AutoCompleteEdit)bindable;
            edit.OnDisplayTextChanged();
            edit.ShowSuggestions();
        }
    }
}
