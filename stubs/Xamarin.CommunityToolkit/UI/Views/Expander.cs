// Stand-in for Xamarin.CommunityToolkit (not served here): the Expander view.
// A layout of a Header and a Content stacked one above the other. The Content stays in the tree in
// a holder that is visible only while IsExpanded is true (so its bindings keep their source);
// tapping the Header (a TapGestureRecognizer added to it, which the phone
// stand-in taps like any other) toggles IsExpanded, which binds two-way to the view model.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Expander : Layout<View>
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).OnHeaderChanged((View)oldValue, (View)newValue));

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).OnContentChanged((View)oldValue));

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).ShowContent());

        readonly TapGestureRecognizer headerTap;
        readonly ContentView contentHolder = new ContentView { IsVisible = false };

        public Expander()
        {
            Children.Add(contentHolder);
            headerTap = new TapGestureRecognizer
            {
                Command = new Command(() => IsExpanded = !IsExpanded)
            };
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(headerTap);
                Children.Remove(oldHeader);
            }

            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(headerTap);
                Children.Insert(0, newHeader);
            }
        }

        void OnContentChanged(View oldContent)
        {
            contentHolder.Content = Content;
            ShowContent();
        }

        /// <summary>The Content stands below the Header and shows only while expanded.</summary>
        void ShowContent()
        {
            contentHolder.IsVisible = IsExpanded && Content != null;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                var request = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins);
                LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, request.Request.Height));
                y += request.Request.Height;
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            double width = 0;
            double height = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                var request = child.Measure(widthConstraint, double.PositiveInfinity, MeasureFlags.IncludeMargins);
                width = System.Math.Max(width, request.Request.Width);
                height += request.Request.Height;
            }

            return new SizeRequest(new Size(width, height));
        }
    }
}
