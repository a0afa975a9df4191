namespace GEOS.Views.HRM.Expenses.Reports {
    using Xamarin.Forms;
    using GEOS.Models;

    public partial class SearchReportsPage : Xamarin.Forms.ContentPage {
        private DataTemplate CreateCheckedItemTemplate() {
            return new DataTemplate(() => {
                var viewCell = new ViewCell();
                var stackLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10.0)
                };
                var label = new Label();
                label.SetBinding(Label.TextProperty, nameof(ItemToCheck.Name));
                label.VerticalOptions = LayoutOptions.Center;
                label.HorizontalOptions = LayoutOptions.StartAndExpand;
                label.FontSize = (double)FindResource("fontBoxes");
                label.FontAttributes = FontAttributes.Bold;
                label.TextColor = (Color)FindResource("TextBoxsColor");
                stackLayout.Children.Add(label);
                var checkBox = new CheckBox();
                checkBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ItemToCheck.IsChecked));
                checkBox.HorizontalOptions = LayoutOptions.EndAndExpand;
                stackLayout.Children.Add(checkBox);
                viewCell.View = stackLayout;
                return viewCell;
            });
        }

        private object FindResource(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value)) {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            return null;
        }
    }
}
