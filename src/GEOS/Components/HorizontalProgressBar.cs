/*
 * Draws the bar with a two-column grid. A background box spans both columns, the progress box sits
 * in the first column, and a label spans both columns on top. A change to Progress goes through
 * OnProgressChanged to ShowProgress, which reweights the two star columns and rewrites the label.
 * The colour and text size properties reach the child views only through bindings to this control.
 */
using Xamarin.Forms;

namespace GEOS.Components
{
    /// <summary>
    /// A horizontal bar filled from the left by Progress (0 to 1), with the percentage written in
    /// its middle, e.g. 0.8 fills four fifths of the bar and shows "80%".
    /// </summary>
    public class HorizontalProgressBar : ContentView
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(HorizontalProgressBar), 0d, propertyChanged: OnProgressChanged);

        public static readonly BindableProperty BackgroundBarColorProperty =
            BindableProperty.Create(nameof(BackgroundBarColor), typeof(Color), typeof(HorizontalProgressBar), Color.LightGray);

        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(HorizontalProgressBar), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(HorizontalProgressBar), Color.Default);

        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create(nameof(TextSize), typeof(double), typeof(HorizontalProgressBar), 14d);

        /// <summary>
        /// The two columns split the width by star weights progress and 1 - progress, which always
        /// add up to 1. For example, 0.25 gives 0.25* and 0.75*, so the bar covers a quarter of the
        /// width.
        /// </summary>
        private readonly ColumnDefinition doneColumn;
        private readonly ColumnDefinition leftColumn;
        private readonly Label progressLabel;

        public HorizontalProgressBar()
        {
            // Starting at 0* and 1* matches the default Progress of 0 before ShowProgress runs.
            doneColumn = new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) };
            leftColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };

            // Zero spacing keeps the two columns touching, so the filled part meets the unfilled
            // part with no gap.
            var grid = new Grid { ColumnSpacing = 0 };
            grid.ColumnDefinitions.Add(doneColumn);
            grid.ColumnDefinitions.Add(leftColumn);

            // Added first so it is drawn beneath the bar and the label, since grid children are
            // drawn in the order they are added.
            var background = new BoxView();
            background.SetBinding(BoxView.ColorProperty, new Binding(nameof(BackgroundBarColor), source: this));
            Grid.SetColumnSpan(background, 2);
            grid.Children.Add(background);

            var bar = new BoxView();
            bar.SetBinding(BoxView.ColorProperty, new Binding(nameof(ProgressColor), source: this));
            // No column is set, so the bar stays in column 0 and its width follows doneColumn.
            grid.Children.Add(bar);

            progressLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            progressLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            progressLabel.SetBinding(Label.FontSizeProperty, new Binding(nameof(TextSize), source: this));
            // Spanning both columns centres the text on the whole bar rather than on the filled
            // part.
            Grid.SetColumnSpan(progressLabel, 2);
            grid.Children.Add(progressLabel);

            Content = grid;
            // The change callback does not run for the initial default value, so this call sets
            // the columns and the "0%" text once.
            ShowProgress();
        }

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public Color BackgroundBarColor
        {
            get => (Color)GetValue(BackgroundBarColorProperty);
            set => SetValue(BackgroundBarColorProperty, value);
        }

        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        private static void OnProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HorizontalProgressBar)bindable).ShowProgress();
        }

        private void ShowProgress()
        {
            // Values outside 0..1 are shown as an empty or a full bar.
            double progress = Progress < 0 ? 0 : (Progress > 1 ? 1 : Progress);
            doneColumn.Width = new GridLength(progress, GridUnitType.Star);
            leftColumn.Width = new GridLength(1 - progress, GridUnitType.Star);
            // The "0" format rounds to a whole percent: 0.666 becomes 66.6, which is shown as
            // "67%".
            progressLabel.Text = string.Format("{0:0}%", progress * 100);
        }
    }
}
