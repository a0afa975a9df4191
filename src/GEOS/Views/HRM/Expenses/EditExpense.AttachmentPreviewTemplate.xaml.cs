/*
 * Builds the expense edit page and, in code, the layout used for each attachment item. The
 * constructor chooses between a new view model and one tied to an existing expense. The attachment
 * template makes a three-row cell for each item: the type text, a preview image with a remove
 * icon, and a PDF marker with a file legend. The cell's fields bind to the item itself. Its two
 * tap commands bind to the page's EditExpenseViewModel, found through the ancestor binding
 * context, and receive the tapped item as their parameter.
 */
using GEOS.Models;
using GEOS.ViewModels.HRM.Expenses;
using GEOS.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using DevExpress.XamarinForms.Navigation;
using DevExpress.XamarinForms.Layout;
using DevExpress.Data.Extensions;

namespace GEOS.Views.HRM.Expenses{
    public partial class EditExpense : ContentPage{
        /// <summary>
        /// A null id leaves ExpenseID unset; otherwise the id is copied in, so EditExpense(42)
        /// gives a view model with ExpenseID = 42.
        /// </summary>
        public EditExpense(int? idExpense = null){
            InitializeComponent();
            BindingContext = idExpense == null ? new EditExpenseViewModel() : new EditExpenseViewModel { ExpenseID = idExpense.Value };
        }

        private DataTemplate CreateAttachmentTemplate(){
            // The DataTemplate calls CreateAttachmentView once per item it displays, so each
            // attachment gets its own view tree, whose binding context is that item.
            return new DataTemplate(CreateAttachmentView);
        }

        /// <summary>
        /// The casts on the resource lookups require "dropDownItemFontSize" to hold a double and
        /// "Secondary" to hold a Color.
        /// </summary>
        private object CreateAttachmentView(){
            var root = new Grid{
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // There are three auto-height rows: the type label in row 0 by default, the preview in
            // row 1 and the PDF row in row 2.
            root.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition{ Height = GridLength.Auto });

            // Attachment type
            var typeLabel = new Label{
                FontSize = (double)FindStaticResource("dropDownItemFontSize"),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = (Color)FindStaticResource("Secondary"),
                Margin = new Thickness(0, 0, 0, 5)
            };
            typeLabel.SetBinding(Label.TextProperty, "TypeString");
            root.Children.Add(typeLabel);

            // Preview and remove button
            var previewGrid = new Grid();
            previewGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = GridLength.Star });
            // The fixed 25-unit column holds the remove icon, and the star column gives the
            // preview the rest of the width.
            previewGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(25) });
            Grid.SetRow(previewGrid, 1);

            var preview = new CachedImage{
                LoadingPlaceholder = "empty.jpg",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 150
            };
            preview.SetBinding(CachedImage.SourceProperty, "ImageSource");
            var previewTap = new TapGestureRecognizer{ NumberOfTapsRequired = 1 };
            // The command comes from the page's view model rather than the item, while "." passes
            // the item itself, so PopUpToWatchAttach knows which attachment was tapped.
            previewTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PopUpToWatchAttach", source: CreateViewModelSource()));
            previewTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            preview.GestureRecognizers.Add(previewTap);
            previewGrid.Children.Add(preview);

            var removeImage = new Image{
                Source = "ic_shortcut_close",
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(removeImage, 1);
            var removeTap = new TapGestureRecognizer{ NumberOfTapsRequired = 1 };
            // This follows the same pattern as the preview: RemoveAttachment receives the tapped
            // attachment item as its parameter.
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("RemoveAttachment", source: CreateViewModelSource()));
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            removeImage.GestureRecognizers.Add(removeTap);
            previewGrid.Children.Add(removeImage);

            root.Children.Add(previewGrid);

            // PDF marker and file legend
            var pdfGrid = new Grid{
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 25,
                Margin = new Thickness(-65, 0, 0, 0)
            };
            // A 30-unit column holds the PDF icon, and the star column gives the legend the
            // remaining width.
            pdfGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(30) });
            pdfGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = GridLength.Star });
            // The whole row, icon and legend together, is shown only when the item's IsPDF is
            // true.
            pdfGrid.SetBinding(VisualElement.IsVisibleProperty, "IsPDF");
            Grid.SetRow(pdfGrid, 2);

            var pdfImage = new Image{
                Source = "pdf_image.png",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30
            };
            pdfGrid.Children.Add(pdfImage);

            var legendLabel = new Label{
                VerticalOptions = LayoutOptions.Center,
                FontSize = 10,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Italic
            };
            legendLabel.SetBinding(Label.TextProperty, "FileLegend");
            Grid.SetColumn(legendLabel, 1);
            pdfGrid.Children.Add(legendLabel);

            root.Children.Add(pdfGrid);

            return root;
        }

        private static RelativeBindingSource CreateViewModelSource(){
            // Walks up the visual tree to the nearest element whose BindingContext is an
            // EditExpenseViewModel; each call creates a new source object.
            return new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditExpenseViewModel));
        }
    }
}
