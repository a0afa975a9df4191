/*
 * Builds one timeline entry for tracking data in code, returned from LoadTrackingTemplate as a
 * two-column grid. The narrow left column stacks a round colored marker, a success image and a
 * thin connector line; the right column holds the bold stage name above a details block with an
 * operator row and three date rows. Every displayed value is a binding path resolved against
 * whatever BindingContext the returned view later receives. Captions go through Translate, and
 * fixed styling values come from FindResource, which is read once while the tree is built.
 */
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    public partial class TrackingsInfo : ContentView
    {
        private object LoadTrackingTemplate()
        {
            // Row 0 is the header (marker plus stage name) and row 1 holds the connector line
            // beside the details, so the line's height follows the details block; column 0 is
            // fixed at 30 to fit the marker.
            var root = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Margin = new Thickness(0, 0, 0, 5)
            };

            // With no row or column set, the marker sits in row 0, column 0. A 30-high box in the
            // 30-wide column with corner radius 15 draws as a circle.
            var stageMarker = new BoxView
            {
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 15
            };
            stageMarker.SetBinding(VisualElement.BackgroundColorProperty, "BackGroundColor");
            root.Children.Add(stageMarker);

            // Added after the marker in the same cell, so the 17.5-high image is drawn centered on
            // top of the circle.
            var successImage = new Image
            {
                HeightRequest = 17.5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            successImage.SetBinding(Image.SourceProperty, "SuccessImage");
            root.Children.Add(successImage);

            var connectorLine = new BoxView
            {
                WidthRequest = 1.5,
                HorizontalOptions = LayoutOptions.Center
            };
            connectorLine.SetBinding(VisualElement.BackgroundColorProperty, "BackGroundColor");
            Grid.SetRow(connectorLine, 1);
            root.Children.Add(connectorLine);

            var stageLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            stageLabel.SetBinding(Label.TextProperty, "Stage.Alias");
            Grid.SetColumn(stageLabel, 1);
            // The resource is resolved now and cast to double, so a later change to "fontBoxes"
            // does not resize this label, and a resource of another type makes the cast throw.
            stageLabel.FontSize = (double)FindResource("fontBoxes");
            root.Children.Add(stageLabel);

            // Row 0 takes the operator row and rows 1 to 3 are filled by the AddDateRow calls
            // below.
            var details = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetColumn(details, 1);
            Grid.SetRow(details, 1);

            var operatorRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(operatorRow, 0);

            var operatorCaption = new Label
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            operatorCaption.SetBinding(Label.TextProperty, Translate("Operator"));
            operatorRow.Children.Add(operatorCaption);

            // A 26 by 26 frame with a BoxView of corner radius 13 gives a circular colored
            // backdrop; the 28 by 28 photo is layered over it in the same cell.
            var photoFrame = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 26,
                WidthRequest = 26
            };
            Grid.SetColumn(photoFrame, 1);

            var photoBackground = new BoxView
            {
                CornerRadius = 13,
                BackgroundColor = (Color)FindResource("Primary")
            };
            photoFrame.Children.Add(photoBackground);

            var operatorPhoto = new CachedImage
            {
                LoadingPlaceholder = "ic_userDefault.png",
                Aspect = Aspect.AspectFit,
                HeightRequest = 28,
                WidthRequest = 28
            };
            // TargetNullValue makes a null PhotoToDisplay fall back to the same default icon used
            // as the loading placeholder.
            operatorPhoto.SetBinding(CachedImage.SourceProperty, new Binding("Operator.PhotoToDisplay") { TargetNullValue = "ic_userDefault.png" });
            photoFrame.Children.Add(operatorPhoto);
            operatorRow.Children.Add(photoFrame);

            var operatorName = new Label
            {
                VerticalOptions = LayoutOptions.Center
            };
            operatorName.SetBinding(Label.TextProperty, "Operator.NameToDisplay");
            Grid.SetColumn(operatorName, 2);
            operatorRow.Children.Add(operatorName);
            details.Children.Add(operatorRow);

            AddDateRow(details, 1, "Open_Date", "OpenDateToDisplay");
            AddDateRow(details, 2, "Start_Date", "StartDateToDisplay");
            AddDateRow(details, 3, "End_Date", "CloseDateToDisplay");

            root.Children.Add(details);
            return root;
        }

        /// <summary>
        /// Adds a caption and value pair as one sub-grid at the given row of details. The caption
        /// column sizes to its text and the value takes the remaining width.
        /// </summary>
        private static void AddDateRow(Grid details, int row, string captionKey, string valuePath)
        {
            var rowGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(rowGrid, row);

            var caption = new Label
            {
                FontAttributes = FontAttributes.Bold
            };
            caption.SetBinding(Label.TextProperty, Translate(captionKey));
            rowGrid.Children.Add(caption);

            var value = new Label();
            value.SetBinding(Label.TextProperty, valuePath);
            Grid.SetColumn(value, 1);
            rowGrid.Children.Add(value);

            details.Children.Add(rowGrid);
        }

        /// <summary>
        /// Turns a translation key into a binding whose text gets a trailing colon, e.g. key
        /// "Open_Date" with translation "Open date" displays "Open date:". The extension is used
        /// from code rather than XAML, so ProvideValue gets a null service provider.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            var extension = new TranslateExtension { Text = key, StringFormat = "{0}:" };
            return ((IMarkupExtension<BindingBase>)extension).ProvideValue(null);
        }

        private object FindResource(string key)
        {
            // Walks from this view up through its parents and returns the first match, so a nearer
            // dictionary overrides an outer one. The result depends on the parent chain at the
            // time of the call.
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                    return value;
            }
            // Fallback to the application dictionary; its indexer throws KeyNotFoundException when
            // the key is absent there too.
            return Application.Current.Resources[key];
        }
    }
}
