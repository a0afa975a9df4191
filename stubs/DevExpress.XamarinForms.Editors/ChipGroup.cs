// Stand-in for DevExpress.XamarinForms (not served here).
// ChipGroup and ChoiceChipGroup: one chip (a tappable label) per item of ItemsSource; tapping a
// chip of a ChoiceChipGroup selects its item (SelectedItem is kept two-way).
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;
using DevExpress.XamarinForms.Core.Internal;

namespace DevExpress.XamarinForms.Editors
{
    public class ChipGroup : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChipGroup), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty DisplayMemberProperty = BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(ChipGroup), null, propertyChanged: OnChipsChanged);
        /// <summary>
        /// IsMultiline is never read in this stub, where chips always wrap onto further lines; in
        /// DevExpress it chooses between a single row of chips and several lines.
        /// </summary>
        public static readonly BindableProperty IsMultilineProperty = BindableProperty.Create(nameof(IsMultiline), typeof(bool), typeof(ChipGroup), false);
        public static readonly BindableProperty ChipTextColorProperty = BindableProperty.Create(nameof(ChipTextColor), typeof(Color), typeof(ChipGroup), Color.Default, propertyChanged: OnChipsChanged);
        /// <summary>
        /// ChipBorderColor and ChipBorderThickness are never read here, so chips are bare labels
        /// with no border, unlike DevExpress, where each chip is drawn with a border of this colour
        /// and width.
        /// </summary>
        public static readonly BindableProperty ChipBorderColorProperty = BindableProperty.Create(nameof(ChipBorderColor), typeof(Color), typeof(ChipGroup), Color.Default);
        public static readonly BindableProperty ChipBorderThicknessProperty = BindableProperty.Create(nameof(ChipBorderThickness), typeof(double), typeof(ChipGroup), 1d);
        public static readonly BindableProperty ChipFontSizeProperty = BindableProperty.Create(nameof(ChipFontSize), typeof(double), typeof(ChipGroup), -1d, propertyChanged: OnChipsChanged);

        readonly FlexLayout chips = new FlexLayout { Wrap = FlexWrap.Wrap };

        public ChipGroup()
        {
            Content = chips;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public bool IsMultiline { get => (bool)GetValue(IsMultilineProperty); set => SetValue(IsMultilineProperty, value); }
        public Color ChipTextColor { get => (Color)GetValue(ChipTextColorProperty); set => SetValue(ChipTextColorProperty, value); }
        public Color ChipBorderColor { get => (Color)GetValue(ChipBorderColorProperty); set => SetValue(ChipBorderColorProperty, value); }
        public double ChipBorderThickness { get => (double)GetValue(ChipBorderThicknessProperty); set => SetValue(ChipBorderThicknessProperty, value); }
        public double ChipFontSize { get => (double)GetValue(ChipFontSizeProperty); set => SetValue(ChipFontSizeProperty, value); }

        /// <summary>What tapping the item's chip does.</summary>
        public virtual void TapChip(object item)
        {
        }

        protected virtual bool IsChipSelected(object item) => false;

        /// <summary>Builds the chips again from the items.</summary>
        protected void UpdateChips()
        {
            chips.Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                var chosen = item;
                var selected = IsChipSelected(item);
                var chip = new Label
                {
                    Text = MemberPath.GetText(item, DisplayMember),
                    TextColor = selected ? ChipSelectedTextColorOrDefault : ChipTextColor,
                    FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None,
                    Margin = new Thickness(4),
                    BindingContext = item
                };
                if (ChipFontSize > 0)
                    chip.FontSize = ChipFontSize;
                chip.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => TapChip(chosen)) });
                chips.Children.Add(chip);
            }
        }

        protected virtual Color ChipSelectedTextColorOrDefault => ChipTextColor;

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var group = (ChipGroup)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= group.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += group.OnCollectionChanged;
            group.UpdateChips();
        }

        protected static void OnChipsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ChipGroup)bindable).UpdateChips();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateChips();
        }
    }

    public class ChoiceChipGroup : ChipGroup
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ChoiceChipGroup), null, BindingMode.TwoWay, propertyChanged: OnChipsChanged);
        public static readonly BindableProperty ChipSelectedTextColorProperty = BindableProperty.Create(nameof(ChipSelectedTextColor), typeof(Color), typeof(ChoiceChipGroup), Color.Default, propertyChanged: OnChipsChanged);
        /// <summary>
        /// ChipSelectedBackgroundColor is never read in this stub, where the selected chip only
        /// gets bold text and ChipSelectedTextColor; DevExpress also fills the selected chip's
        /// background with this colour.
        /// </summary>
        public static readonly BindableProperty ChipSelectedBackgroundColorProperty = BindableProperty.Create(nameof(ChipSelectedBackgroundColor), typeof(Color), typeof(ChoiceChipGroup), Color.Default);

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public Color ChipSelectedTextColor { get => (Color)GetValue(ChipSelectedTextColorProperty); set => SetValue(ChipSelectedTextColorProperty, value); }
        public Color ChipSelectedBackgroundColor { get => (Color)GetValue(ChipSelectedBackgroundColorProperty); set => SetValue(ChipSelectedBackgroundColorProperty, value); }

        public override void TapChip(object item)
        {
            SelectedItem = item;
        }

        protected override bool IsChipSelected(object item) => Equals(item, SelectedItem);

        protected override Color ChipSelectedTextColorOrDefault => ChipSelectedTextColor;
    }
}
