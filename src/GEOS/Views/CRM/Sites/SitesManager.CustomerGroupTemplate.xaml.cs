/*
 * Builds a data template that shows each customer group as one padded label bound to the group's
 * Name and styled from page resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.CRM.Sites;
using DevExpress.XamarinForms.Navigation;
using GEOS.Models.CRM;
using DevExpress.XamarinForms.Editors;

namespace GEOS.Views.CRM.Sites
{
    public partial class SitesManager : ContentPage
    {
        private DataTemplate CreateGroupItemTemplate()
        {
            // The factory runs each time an item is realized, so every item gets its own grid and
            // label.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding(nameof(GroupCustomerClass.Name)));
                // The casts expect these resources to hold a Color and a double.
                label.TextColor = (Color)FindResource("TextBoxsColor");
                label.FontSize = (double)FindResource("dropDownItemFontSize");
                label.Padding = new Thickness(10);

                grid.Children.Add(label);
                return grid;
            });
        }
    }
}
