/*
 * Builds the row template for a category filter list, where each row shows an item's name in bold
 * with a checkbox beside it. The template's factory creates the label, the checkbox and their
 * horizontal layout, binds them to the item, and wraps the layout in a cell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GEOS.Models.TSM;
using GEOS.ViewModels.TSM.QRModule;
using DevExpress.XamarinForms.Editors;

namespace GEOS.Views.TSM.QRModule.TabsContent
{
    public partial class DrawingInfo : ContentView
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each row created, so every row gets its own label and
            // checkbox.
            DataTemplate LocationItemTemplate = new DataTemplate(() =>
            {
                Label NameLabel = new Label()
                {
                    FontSize = (double)FindStaticResource("fontBoxes")
                };
                // Binding paths resolve against each row's bound item.
                NameLabel.SetBinding(Label.TextProperty, "Name");
                NameLabel.VerticalOptions = LayoutOptions.Center;
                NameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                NameLabel.SetValue(Label.FontSizeProperty, FindStaticResource("fontBoxes"));
                NameLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                NameLabel.SetValue(Label.TextColorProperty, FindStaticResource("TextBoxsColor"));


                StackLayout Layout = new StackLayout();
                Layout.Orientation = StackOrientation.Horizontal;
                Layout.HorizontalOptions = LayoutOptions.FillAndExpand;
                Layout.Padding = 10;
                Layout.Children.Add(NameLabel);

                // The checkbox expands toward the end while the label expands from the start,
                // which pushes the checkbox to the right edge.
                CheckBox Checked = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // IsChecked binds two-way by default, so ticking a row writes back to the item.
                Checked.SetBinding(CheckBox.IsCheckedProperty, "IsChecked");
                Layout.Children.Add(Checked);

                ViewCell viewCell = new ViewCell();
                viewCell.View = Layout;

                return viewCell;

            });

            return LocationItemTemplate;
        }
    }
}
