/*
 * Builds, in code, the view for one attachment row on the expense edit page and returns it as a
 * plain object. The row stacks a type label above two alternative layouts: an image preview with a
 * remove button, and a PDF row with an icon, a tappable file name and a remove button. Both
 * layouts are always created, and the item's IsImage and IsPDF flags choose which one shows. The
 * taps run commands on the nearest ancestor EditExpenseViewModel and pass the row's own item, so
 * the view model decides what removing or opening means.
 */
using DevExpress.XamarinForms.Editors;
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels;
using GEOS.ViewModels.HRM.Expenses;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    public partial class EditExpense : ContentPage
    {
        private sealed partial class AttachmentRowTemplate
        {
            internal object LoadDataTemplate()
            {
                // Outer container; the left margin of 20 against a right margin of 10 indents the
                // row from the page edge.
                var result = new StackLayout
                {
                    Margin = new Thickness(20.0, 0.0, 10.0, 0.0),
                    Orientation = StackOrientation.Vertical
                };

                var typeLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    Margin = new Thickness(0.0, 0.0, 0.0, 5.0)
                };
                // Binding paths come from AttachmentITEM through nameof, so renaming those
                // properties also changes the paths here.
                typeLabel.SetBinding(Label.TextProperty, nameof(AttachmentITEM.TypeString));
                // Dynamic resources follow later changes to these keys in the app resources
                // instead of copying the values once.
                typeLabel.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
                typeLabel.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
                result.Children.Add(typeLabel);

                var imagePanel = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                // If both IsImage and IsPDF are true, both layouts show; if both are false, only
                // the type label shows.
                imagePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(AttachmentITEM.IsImage));

                var preview = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 150.0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The preview source is bound straight to the item's file path.
                preview.SetBinding(Image.SourceProperty, nameof(AttachmentITEM.FilePath));
                imagePanel.Children.Add(preview);

                var removeImage = new Image
                {
                    Source = "ic_shortcut_close",
                    WidthRequest = 25.0,
                    HeightRequest = 25.0,
                    VerticalOptions = LayoutOptions.Center
                };
                var removeImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The row's binding context is the attachment, so the command is found by walking
                // up the parent chain to the first binding context of type EditExpenseViewModel.
                removeImageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RemoveAttachment",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditExpenseViewModel))));
                // The "." path passes the row's whole binding context, which tells the command
                // which attachment was tapped.
                removeImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                removeImage.GestureRecognizers.Add(removeImageTap);
                imagePanel.Children.Add(removeImage);
                result.Children.Add(imagePanel);

                // Three columns: a 30-unit icon column, a star column that takes the remaining
                // width for the file name, and a 25-unit column for the remove button, all in one
                // row 40 units high.
                var pdfRow = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = 40.0 } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 30.0 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 25.0 }
                    }
                };
                pdfRow.SetBinding(VisualElement.IsVisibleProperty, nameof(AttachmentITEM.IsPDF));

                var pdfIcon = new Image
                {
                    Source = "pdf_image",
                    VerticalOptions = LayoutOptions.Center
                };
                // The icon sets no column, so it stays in column 0.
                pdfRow.Children.Add(pdfIcon);

                var fileNameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextDecorations = TextDecorations.Underline
                };
                fileNameLabel.SetBinding(Label.TextProperty, nameof(AttachmentITEM.FileName));
                Grid.SetColumn(fileNameLabel, 1);
                fileNameLabel.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
                fileNameLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
                var openPdfTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Opening hands the view model the same item the remove buttons pass.
                openPdfTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                openPdfTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenPDF",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditExpenseViewModel))));
                fileNameLabel.GestureRecognizers.Add(openPdfTap);
                pdfRow.Children.Add(fileNameLabel);

                // This button gets no size request, so the 25-unit column and the 40-unit row
                // bound its size.
                var removePdf = new Image
                {
                    Source = "ic_shortcut_close",
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(removePdf, 2);
                var removePdfTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                removePdfTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RemoveAttachment",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditExpenseViewModel))));
                removePdfTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                removePdf.GestureRecognizers.Add(removePdfTap);
                pdfRow.Children.Add(removePdf);
                result.Children.Add(pdfRow);

                return result;
            }
        }
    }
}
