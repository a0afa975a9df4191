// Stands in for SignaturePad.Forms (not served here): SignaturePadView, the pad the user signs
// on. It keeps the strokes drawn (the phone's "sign" adds one through AddStroke), shows its
// caption and a clear button once something is drawn, and draws the strokes into an image.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty CaptionTextProperty =
            BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), string.Empty);

        public static readonly BindableProperty ClearTextProperty =
            BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), "Clear");

        const float StrokeWidth = 2f;
        const float StrokesMargin = 10f;

        readonly List<Point[]> strokes = new List<Point[]>();
        readonly Button clearButton;

        public SignaturePadView()
        {
            var caption = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.End
            };
            caption.SetBinding(Label.TextProperty, new Binding(nameof(CaptionText), source: this));

            clearButton = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            clearButton.SetBinding(Button.TextProperty, new Binding(nameof(ClearText), source: this));
            clearButton.Clicked += (sender, e) => Clear();

            Content = new Grid
            {
                Children = { caption, clearButton }
            };
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        /// <summary>
        /// The strokes drawn, each the points the finger went through, in pad coordinates.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes => strokes.Select(s => s.AsEnumerable()).ToList();

        public bool IsBlank => strokes.Count == 0;

        /// <summary>
        /// The user draws one stroke through the given points.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (stroke.Length == 0)
                return;

            strokes.Add(stroke);
            clearButton.IsVisible = true;
        }

        public void Clear()
        {
            strokes.Clear();
            clearButton.IsVisible = false;
        }

        /// <summary>
        /// The strokes drawn as an image of the pad, or null when nothing is drawn.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            if (IsBlank)
                return Task.FromResult<Stream>(null);

            var points = strokes.SelectMany(s => s).ToList();
            int width = Side(Width, WidthRequest, points.Max(p => p.X));
            int height = Side(Height, HeightRequest, points.Max(p => p.Y));

            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint())
            {
                var canvas = surface.Canvas;
                // Without a background colour the pad is transparent, as on screen; a JPEG has no
                // transparency, so it gets white.
                if (BackgroundColor != Color.Default)
                    canvas.Clear(ToSkia(BackgroundColor));
                else
                    canvas.Clear(format == SignatureImageFormat.Jpeg ? SKColors.White : SKColors.Transparent);

                paint.Color = ToSkia(StrokeColor);
                paint.IsAntialias = true;
                paint.StrokeWidth = StrokeWidth;
                paint.StrokeCap = SKStrokeCap.Round;
                paint.StrokeJoin = SKStrokeJoin.Round;

                foreach (var stroke in strokes)
                {
                    if (stroke.Length == 1)
                    {
                        paint.Style = SKPaintStyle.Fill;
                        canvas.DrawCircle((float)stroke[0].X, (float)stroke[0].Y, StrokeWidth / 2, paint);
                        continue;
                    }

                    paint.Style = SKPaintStyle.Stroke;
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        for (int i = 1; i < stroke.Length; i++)
                        {
                            path.LineTo((float)stroke[i].X, (float)stroke[i].Y);
                        }
                        canvas.DrawPath(path, paint);
                    }
                }

                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
                }
            }
        }

        /// <summary>
        /// A side of the image: the pad's laid-out size, else the size asked for, else enough to
        /// hold the strokes.
        /// </summary>
        static int Side(double laidOut, double requested, double strokesReach)
        {
            if (laidOut > 0)
                return (int)System.Math.Ceiling(laidOut);
            if (requested > 0)
                return (int)System.Math.Ceiling(requested);
            return (int)System.Math.Ceiling(System.Math.Max(strokesReach, 0) + StrokesMargin);
        }

        static SKColor ToSkia(Color color)
        {
            if (color == Color.Default)
                color = Color.Black;
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
