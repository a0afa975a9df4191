/*
 * Builds the per-item view for the page's attachment list in code. Each item shows its type label,
 * then an image preview panel or a PDF row; which one appears depends on the item's IsImage and
 * IsPDF flags. Tapping a close icon or the PDF name runs a command on the enclosing
 * AddExpenseViewModel, with the tapped attachment passed along. Style values come from page
 * resources first and application resources second.
 */
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses
{
    public partial class AddExpense : ContentPage
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory delegate runs once for each displayed item, so every attachment gets its
            // own view tree bound to that item.
            return new DataTemplate(LoadAttachmentTemplate);
        }

        private object LoadAttachmentTemplate()
        {
            var root = new StackLayout
            {
                Margin = new Thickness(20d, 0d, 10d, 0d),
                Orientation = StackOrientation.Vertical
            };

            var typeLabel = new Label
            {
                FontSize = (double)FindTemplateResource("dropDownItemFontSize"),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = (Color)FindTemplateResource("TextBoxsColor"),
                Margin = new Thickness(0d, 0d, 0d, 5d)
            };
            typeLabel.SetBinding(Label.TextProperty, nameof(AttachmentITEM.TypeString));
            root.Children.Add(typeLabel);

            var imagePanel = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Both panels are always built and only their visibility is bound. If both flags are
            // true, both show; if neither is, only the type label is visible.
            imagePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(AttachmentITEM.IsImage));

            var preview = new Image
            {
                HeightRequest = 130d,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            preview.SetBinding(Image.SourceProperty, nameof(AttachmentITEM.FilePath));
            imagePanel.Children.Add(preview);

            var removeImage = new Image
            {
                Source = "ic_shortcut_close",
                WidthRequest = 25d,
                HeightRequest = 25d,
                VerticalOptions = LayoutOptions.Center
            };
            removeImage.GestureRecognizers.Add(CreateViewModelTap("RemoveAttachment"));
            imagePanel.Children.Add(removeImage);
            root.Children.Add(imagePanel);

            // Three columns hold the icon (30), the file name (star, takes the rest) and the close
            // icon (25). The icon has no column set, so it stays in column 0.
            var pdfGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(40d) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30d) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(25d) }
                }
            };
            pdfGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(AttachmentITEM.IsPDF));

            var pdfIcon = new Image
            {
                Source = "pdf_image",
                VerticalOptions = LayoutOptions.Center
            };
            pdfGrid.Children.Add(pdfIcon);

            var fileNameLabel = new Label
            {
                FontSize = (double)FindTemplateResource("dropDownItemFontSize"),
                TextColor = (Color)FindTemplateResource("Primary"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextDecorations = TextDecorations.Underline
            };
            fileNameLabel.SetBinding(Label.TextProperty, nameof(AttachmentITEM.FileName));
            Grid.SetColumn(fileNameLabel, 1);
            // Tapping the underlined name sends this attachment to the view model's OpenPDF
            // command.
            fileNameLabel.GestureRecognizers.Add(CreateViewModelTap("OpenPDF"));
            pdfGrid.Children.Add(fileNameLabel);

            var removePdf = new Image
            {
                Source = "ic_shortcut_close",
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(removePdf, 2);
            removePdf.GestureRecognizers.Add(CreateViewModelTap("RemoveAttachment"));
            pdfGrid.Children.Add(removePdf);

            root.Children.Add(pdfGrid);
            return root;
        }

        private static TapGestureRecognizer CreateViewModelTap(string commandPath)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The item's own binding context is the attachment, so the command must come from the
            // first ancestor whose binding context is an AddExpenseViewModel. commandPath names a
            // property on that view model.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath,
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AddExpenseViewModel))));
            // "." binds the parameter to the current item, which tells the command which
            // attachment was tapped.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            return tap;
        }

        private object FindTemplateResource(string key)
        {
            // A page resource overrides an application resource with the same key. If neither
            // dictionary has the key, the application indexer throws, and callers' casts fail on a
            // value of the wrong type.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
