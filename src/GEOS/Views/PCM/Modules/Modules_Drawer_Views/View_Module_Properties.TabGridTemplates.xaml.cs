/*
 * Builds, in code, the item templates for this view's tab strip and value list. Each tab is a
 * two-row grid with a centered label bound to a TabModel's name, color and font attributes, over a
 * thin bar in the same color. Tapping a tab raises TabView_Tapped with that tab's Id as the
 * parameter. Values show as bold labels bound to a Value property.
 */
using GEOS.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.Modules.Modules_Drawer_Views
{
    public partial class View_Module_Properties : ContentView
    {
        private DataTemplate CreateTabTemplate()
        {
            // The factory runs once per displayed item, so every tab gets its own grid, recognizer
            // and bindings.
            return new DataTemplate(() =>
            {
                // Row 1 is 1.5 units tall and forms the underline. Column 0 is 150 wide and holds
                // both children, since neither sets a column.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(1.5) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(150) },
                        new ColumnDefinition { Width = new GridLength(2) }
                    }
                };

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Binding the parameter to Id lets the shared handler know which tab was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(TabModel.Id));
                tap.Tapped += TabView_Tapped;
                grid.GestureRecognizers.Add(tap);

                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(TabModel.Name));
                label.SetBinding(Label.TextColorProperty, nameof(TabModel.Color));
                label.SetBinding(Label.FontAttributesProperty, nameof(TabModel.FontAttributes));
                object fontSize;
                // The view's own resources are checked before the application's. If neither has
                // the key, the label keeps its default size.
                if (Resources.TryGetValue("fontBoxes", out fontSize)
                    || (Application.Current != null && Application.Current.Resources.TryGetValue("fontBoxes", out fontSize)))
                {
                    // The resource must hold a double for this cast to succeed.
                    label.FontSize = (double)fontSize;
                }
                grid.Children.Add(label);

                var underline = new BoxView();
                Grid.SetRow(underline, 1);
                // Binding the bar to the same Color as the text keeps the underline in step with
                // the label.
                underline.SetBinding(VisualElement.BackgroundColorProperty, nameof(TabModel.Color));
                grid.Children.Add(underline);

                return grid;
            });
        }

        private DataTemplate CreateValueTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold
                };
                // The binding uses a plain string path, so this template does not depend on the
                // item's type.
                label.SetBinding(Label.TextProperty, "Value");
                return label;
            });
        }
    }
}
