/*
 * Builds the drop-down item template for company entries: a centered label bound to each item's
 * Abbreviation and styled with resources looked up first on the page, then on the application.
 */
using GEOS.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses.Reports
{
    public partial class SendReportPage : ContentPage
    {
        private DataTemplate CreateCompanyItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                label.SetBinding(Label.TextProperty, nameof(CompaniesItem.Abbreviation));
                // These lookups run inside the factory, so each label gets the resource values
                // current when it is created.
                label.FontSize = (double)FindStaticResource("dropDownItemFontSize");
                label.TextColor = (Color)FindStaticResource("TextBoxsColor");
                return label;
            });
        }

        private object FindStaticResource(string key)
        {
            // A page resource overrides an application resource with the same key, and a key found
            // in neither returns null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
