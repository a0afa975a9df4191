/*
 * Builds the row template for the leave editor's attachment list, with a file icon, the bound file
 * name and a remove icon per item. The remove icon's tap command comes from the enclosing
 * EditLeaveViewModel, not from the item.
 */
using GEOS.Models;
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Leaves
{
    public partial class EditLeave : ContentPage
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory runs once for each displayed item, so every row gets its own controls,
            // and its binding context is the attachment item that the name label binds to.
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    Margin = new Thickness(20, 13, 10, 0),
                    Orientation = StackOrientation.Vertical
                };

                // Fixed 30 and 25 unit columns flank a star column, so the file name takes
                // whatever width is left.
                var row = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 40 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 30 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 25 }
                    }
                };

                var fileIcon = new Image { Source = "pdf_image" };
                row.Children.Add(fileIcon);

                var fileNameLabel = new Label();
                fileNameLabel.SetBinding(Label.TextProperty, nameof(AttachmentITEM.FileName));
                Grid.SetColumn(fileNameLabel, 1);
                // The casts expect these resources to hold a double and a Color, and any other
                // type throws when a row is built.
                fileNameLabel.FontSize = (double)FindStaticResource("dropDownItemFontSize");
                fileNameLabel.TextColor = (Color)FindStaticResource("Primary");
                fileNameLabel.HorizontalTextAlignment = TextAlignment.Center;
                fileNameLabel.VerticalTextAlignment = TextAlignment.Center;
                fileNameLabel.TextDecorations = TextDecorations.Underline;
                row.Children.Add(fileNameLabel);

                var removeIcon = new Image { Source = "ic_shortcut_close" };
                Grid.SetColumn(removeIcon, 2);

                var removeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The row's own binding context is the attachment, so the command is looked up on
                // the nearest ancestor context of type EditLeaveViewModel.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("RemoveAttachment",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditLeaveViewModel))));
                removeIcon.GestureRecognizers.Add(removeTap);
                row.Children.Add(removeIcon);

                container.Children.Add(row);
                return container;
            });
        }
    }
}
