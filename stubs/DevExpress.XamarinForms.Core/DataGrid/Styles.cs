// Stand-in for DevExpress.XamarinForms (not served here).
// CellStyle and ColumnHeaderStyle: the font, colours and padding of a grid's cells and headers.
using Xamarin.Forms;

namespace DevExpress.XamarinForms.DataGrid
{
    public abstract class GridStyleBase : BindableObject
    {
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(GridStyleBase), -1d);
        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(GridStyleBase), Color.Default);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(GridStyleBase), FontAttributes.None);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(GridStyleBase), default(Thickness));
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(GridStyleBase), Color.Default);

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

        internal void Apply(Label label)
        {
            if (FontSize > 0)
                label.FontSize = FontSize;
            label.TextColor = FontColor;
            label.FontAttributes = FontAttributes;
            label.Padding = Padding;
            label.BackgroundColor = BackgroundColor;
        }
    }

    public class CellStyle : GridStyleBase
    {
    }

    public class ColumnHeaderStyle : GridStyleBase
    {
    }
}
