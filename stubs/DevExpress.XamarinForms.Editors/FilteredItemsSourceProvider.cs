// Stand-in for DevExpress.XamarinForms (not served here).
// FilteredItemsSourceProvider: the suggestions an AutoCompleteEdit offers, the items of
// SuggestionsSource (or ItemsSource) whose FilterMembers match the typed text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using DevExpress.XamarinForms.Core.Internal;

namespace DevExpress.XamarinForms.Editors
{
    public class FilteredItemsSourceProvider : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(FilteredItemsSourceProvider), null);
        public static readonly BindableProperty SuggestionsSourceProperty = BindableProperty.Create(nameof(SuggestionsSource), typeof(IEnumerable), typeof(FilteredItemsSourceProvider), null);
        public static readonly BindableProperty FilterModeProperty = BindableProperty.Create(nameof(FilterMode), typeof(FilterMode), typeof(FilteredItemsSourceProvider), FilterMode.StartsWith);
        public static readonly BindableProperty FilterComparisonTypeProperty = BindableProperty.Create(nameof(FilterComparisonType), typeof(StringComparison), typeof(FilteredItemsSourceProvider), StringComparison.CurrentCultureIgnoreCase);
        public static readonly BindableProperty FilterMembersProperty = BindableProperty.Create(nameof(FilterMembers), typeof(string), typeof(FilteredItemsSourceProvider), null);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public IEnumerable SuggestionsSource { get => (IEnumerable)GetValue(SuggestionsSourceProperty); set => SetValue(SuggestionsSourceProperty, value); }
        public FilterMode FilterMode { get => (FilterMode)GetValue(FilterModeProperty); set => SetValue(FilterModeProperty, value); }
        public StringComparison FilterComparisonType { get => (StringComparison)GetValue(FilterComparisonTypeProperty); set => SetValue(FilterComparisonTypeProperty, value); }
        public string FilterMembers { get => (string)GetValue(FilterMembersProperty); set => SetValue(FilterMembersProperty, value); }

        /// <summary>The source the suggestions are taken from.</summary>
        internal IEnumerable Source => SuggestionsSource ?? ItemsSource;

        /// <summary>The items matching the text; none for an empty text.</summary>
        internal IList<object> GetSuggestions(string text, string displayMember)
        {
            if (string.IsNullOrEmpty(text) || Source == null)
                return new List<object>();
            var members = string.IsNullOrEmpty(FilterMembers)
                ? new[] { displayMember }
                : FilterMembers.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return Source.Cast<object>()
                .Where(item => members.Any(member => Matches(MemberPath.GetText(item, member), text)))
                .ToList();
        }

        bool Matches(string value, string text)
        {
            if (value == null)
                return false;
            return FilterMode == FilterMode.Contains
                ? value.IndexOf(text, FilterComparisonType) >= 0
                : value.StartsWith(text, FilterComparisonType);
        }
    }
}
