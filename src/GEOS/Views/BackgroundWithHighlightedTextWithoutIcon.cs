/*
 * Shows one Label, padded 10 left and right and 8 top and bottom. Its text and colour are bound to
 * this view's own Text and TextColor, so a list can set or bind those properties on the row
 * without reaching the label.
 */
using Xamarin.Forms;

namespace GEOS.Views
{
    /// <summary>
    /// A row of a drop-down list: its text, in TextColor, on the row's background. VisibleSearch,
    /// ColorTochFont and AfterTochSearchTextColor hold the touch-highlight settings the lists set.
    /// </summary>
    public class BackgroundWithHighlightedTextWithoutIcon : ContentView
    {
        /// <summary>
        /// Null by default, so the row shows no text until a list sets or binds Text.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BackgroundWithHighlightedTextWithoutIcon), null);
        /// <summary>
        /// Color.Default leaves the label in the platform's default text colour.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BackgroundWithHighlightedTextWithoutIcon), Color.Default);
        public static readonly BindableProperty VisibleSearchProperty = BindableProperty.Create(nameof(VisibleSearch), typeof(bool), typeof(BackgroundWithHighlightedTextWithoutIcon), false);
        public static readonly BindableProperty ColorTochFontProperty = BindableProperty.Create(nameof(ColorTochFont), typeof(Color), typeof(BackgroundWithHighlightedTextWithoutIcon), Color.Default);
        public static readonly BindableProperty AfterTochSearchTextColorProperty = BindableProperty.Create(nameof(AfterTochSearchTextColor), typeof(Color), typeof(BackgroundWithHighlightedTextWithoutIcon), Color.Default);

        public BackgroundWithHighlightedTextWithoutIcon()
        {
            var label = new Label { Padding = new Thickness(10, 8) };
            // The source is this view and not the BindingContext. The label therefore follows the
            // view's Text even when the row's binding context is an item with other member names.
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            Content = label;
        }

        /// <summary>
        /// Goes through GetValue and SetValue so that values bound on TextProperty and values set
        /// in code both reach the label binding.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public bool VisibleSearch
        {
            get { return (bool)GetValue(VisibleSearchProperty); }
            set { SetValue(VisibleSearchProperty, value); }
        }

        public Color ColorTochFont
        {
            get { return (Color)GetValue(ColorTochFontProperty); }
            set { SetValue(ColorTochFontProperty, value); }
        }

        public Color AfterTochSearchTextColor
        {
            get { return (Color)GetValue(AfterTochSearchTextColorProperty); }
            set { SetValue(AfterTochSearchTextColorProperty, value); }
        }
    }
}
