/*
 * Builds, in code, the item template for the employee list on the report-sending page. Each row
 * shows a round avatar, the employee's name and a close icon. Row controls bind to the item's
 * properties, while the close icon's tap reaches past the item to the page's view model. Colours
 * and font size come from dynamic resources, so they follow changes to the resource dictionary.
 */
using NORBEMEX.Models;
using NORBEMEX.ViewModels.HRM.Expenses.Reports;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendReportPage : ContentPage
    {
        private static DataTemplate CreateEmployeeItemTemplate()
        {
            // The factory lambda runs for each realized item, so every row gets its own controls
            // and nothing is shared between rows.
            return new DataTemplate(() =>
            {
                var row = new StackLayout
                {
                    Margin = new Thickness(5, 10, 10, 0),
                    Orientation = StackOrientation.Horizontal
                };

                // Grid children with no row or column set share one cell, so badge, initials and
                // photo stack, with later children drawn on top.
                var avatar = new Grid
                {
                    HeightRequest = 35,
                    WidthRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var badge = new BoxView
                {
                    HeightRequest = 32,
                    WidthRequest = 32,
                    CornerRadius = 16,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                badge.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
                avatar.Children.Add(badge);

                var initials = new Label
                {
                    FontSize = 11,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                initials.SetBinding(Label.TextProperty, nameof(EmployeeITEM.NameAbbreviation));
                avatar.Children.Add(initials);

                var photo = new Image
                {
                    WidthRequest = 35,
                    HeightRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The photo covers the initials whenever it has a source; otherwise the initials
                // show on the coloured badge.
                photo.SetBinding(Image.SourceProperty, nameof(EmployeeITEM.PhotoSource));
                avatar.Children.Add(photo);

                row.Children.Add(avatar);

                var name = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                name.SetBinding(Label.TextProperty, nameof(EmployeeITEM.Name));
                name.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
                name.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
                row.Children.Add(name);

                var remove = new Image
                {
                    Source = "ic_shortcut_close",
                    WidthRequest = 25,
                    HeightRequest = 25,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The row's binding context is the employee item, so the command is found on the
                // nearest ancestor whose binding context is a SendReportViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("RemoveEmployee",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SendReportViewModel))));
                // The "." path binds to the whole binding context, so the tapped employee item
                // itself is passed as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                remove.GestureRecognizers.Add(tap);

                row.Children.Add(remove);

                return row;
            });
        }
    }
}
