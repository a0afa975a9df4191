/*
 * Builds, in code, the item template for tracking cards: each data item becomes a Frame wrapping a
 * three-row, two-column Grid. All bindings resolve against the bound item, using ModuleTracking
 * property names or nested string paths into its Stage and Operator objects. Row 0 shows the
 * success icon and stage, row 1 the operator's photo and name, and row 2 the open, start and close
 * dates.
 */
using Plugin.XamarinFormsSaveOpenPDFPackage;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Models.TSM;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Security.Cryptography;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Services;
using DevExpress.XamarinForms.Scheduler;
using GEOS.Services;
using GEOS.Models;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    public partial class TrackingsInfo : ContentView
    {
        /// <summary>
        /// Returns a template, not a view; each list or collection that uses it gets a fresh card
        /// per item.
        /// </summary>
        private DataTemplate CreateTrackingItemTemplate()
        {
            // The factory runs once per realised item, so the controls below are never shared
            // between cards.
            return new DataTemplate(() =>
            {
                var card = new Frame
                {
                    Padding = 8,
                    HasShadow = false
                };
                // Binding the Frame background lets the 8-unit padding strip show the same colour
                // as the Grid inside it.
                card.SetBinding(VisualElement.BackgroundColorProperty, nameof(ModuleTracking.BackGroundColor));

                var successImage = new Image
                {
                    HeightRequest = 24,
                    WidthRequest = 24
                };
                successImage.SetBinding(Image.SourceProperty, nameof(ModuleTracking.SuccessImage));

                var content = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                content.SetBinding(VisualElement.BackgroundColorProperty, nameof(ModuleTracking.BackGroundColor));

                var stageLabel = new Label { FontAttributes = FontAttributes.Bold };
                // String paths such as this one are resolved at runtime against the item's nested
                // Stage object, so nameof cannot check them.
                stageLabel.SetBinding(Label.TextProperty, "Stage.Alias");

                var operatorPhoto = new Image
                {
                    HeightRequest = 40,
                    WidthRequest = 40,
                    Aspect = Aspect.AspectFill
                };
                operatorPhoto.SetBinding(Image.SourceProperty, "Operator.PhotoToDisplay");

                var operatorName = new Label { VerticalOptions = LayoutOptions.Center };
                operatorName.SetBinding(Label.TextProperty, "Operator.NameToDisplay");

                var openDate = new Label();
                openDate.SetBinding(Label.TextProperty, nameof(ModuleTracking.OpenDateToDisplay));

                var startDate = new Label();
                startDate.SetBinding(Label.TextProperty, nameof(ModuleTracking.StartDateToDisplay));

                var closeDate = new Label();
                closeDate.SetBinding(Label.TextProperty, nameof(ModuleTracking.CloseDateToDisplay));

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { successImage, stageLabel }
                };

                var dates = new StackLayout
                {
                    Children = { openDate, startDate, closeDate }
                };

                content.Children.Add(header, 0, 0);
                // Without the span, the header would sit only in the Auto column, widening it to
                // fit the stage text and pushing the operator name to the right.
                Grid.SetColumnSpan(header, 2);
                content.Children.Add(operatorPhoto, 0, 1);
                // Column 1 is Star-sized, so the name takes whatever width the 40-unit photo
                // leaves.
                content.Children.Add(operatorName, 1, 1);
                content.Children.Add(dates, 0, 2);
                Grid.SetColumnSpan(dates, 2);

                card.Content = content;
                return card;
            });
        }
    }
}
