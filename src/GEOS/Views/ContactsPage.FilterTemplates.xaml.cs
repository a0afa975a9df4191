/*
 * Builds, in code, the item views for three list templates on the contacts page: a centered text
 * cell, a flag-and-country row, and a rounded filter tag that can be removed. Each
 * LoadDataTemplate call creates a new Grid. Its children bind by property path to whatever item
 * becomes the grid's binding context. The filter tag takes its "Primary" color from the page's
 * resources, or from the application's if the page lacks it. A tap on the tag's close image goes
 * both to the page's ClearSearchBar handler and to a RemoveFromFilter command on the page's view
 * model.
 */
using System;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels;

namespace GEOS.Views
{
    [XamlFilePath("Views\\FlyoutPages\\ContactsPage.xaml")]
    public partial class ContactsPage : ContentPage
    {
        private sealed partial class EnumeratedItemTemplate
        {
            /// <summary>
            /// Each call returns a new two-row grid: the first row is fixed at 30 units and the
            /// second sizes to its content.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid
                {
                    Padding = new Thickness(2.0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Label label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "Namel18N");
                // Spanning both rows lets the label cover the full cell height, 30 plus the auto
                // row, so its centered text sits in the middle of the whole cell.
                Grid.SetRowSpan(label, 2);
                grid.Children.Add(label);
                return grid;
            }
        }

        private sealed class CountryItemTemplate
        {
            public CountryItemTemplate()
            {
            }
            internal object[] parentValues;
            internal ContactsPage root;
            /// <summary>
            /// The 30-unit column holds the flag and the star column gives all remaining width to
            /// the country name.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid
                {
                    Padding = new Thickness(4.0, 2.0, 4.0, 2.0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // A request of 27.5 fits inside the 30 by 30 cell, leaving a small gap around the
                // flag.
                Image flag = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 27.5,
                    WidthRequest = 27.5
                };
                flag.SetBinding(Image.SourceProperty, "CountryISO2");
                grid.Children.Add(flag);

                Label country = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                country.SetBinding(Label.TextProperty, "Country");
                Grid.SetColumn(country, 1);
                grid.Children.Add(country);
                return grid;
            }
        }

        private sealed partial class FilterBallonTemplate
        {
            public FilterBallonTemplate()
            {
            }
            internal object[] parentValues;
            internal ContactsPage root;
            internal object LoadDataTemplate()
            {
                // The right and bottom margins of 5 keep neighbouring tags apart.
                Grid grid = new Grid
                {
                    Margin = new Thickness(0.0, 0.0, 5.0, 5.0)
                };
                // Both auto columns size to their content, the text and the close icon, while the
                // single row is fixed at 28.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28) });

                object primary;
                // The page's own resources take precedence, and the application's dictionary is
                // used when there is no root or no local "Primary" entry.
                if (root == null || !root.Resources.TryGetValue("Primary", out primary))
                    primary = Application.Current.Resources["Primary"];

                // The cast assumes the resource holds a Color, and the box spans both columns so
                // one rounded background sits behind the text and the icon.
                BoxView background = new BoxView
                {
                    BackgroundColor = (Color)primary,
                    CornerRadius = new CornerRadius(12)
                };
                Grid.SetColumnSpan(background, 2);
                grid.Children.Add(background);

                Label text = new Label
                {
                    TextColor = Color.White,
                    Margin = new Thickness(12.5, 0.0, 2.5, 0.0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                text.SetBinding(Label.TextProperty, "ValueToDisplay");
                grid.Children.Add(text);

                Image close = new Image
                {
                    Source = ImageSource.FromFile("ic_closeWhite.png"),
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 14.0,
                    HeightRequest = 14.0,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
                };
                Grid.SetColumn(close, 1);
                // An opacity of 0.2 while pressed gives visible tap feedback through the toolkit
                // touch effect.
                close.SetValue(TouchEffect.PressedOpacityProperty, 0.2);

                TapGestureRecognizer recognizer = new TapGestureRecognizer();
                // The "." path binds the parameter to the tag's own item, so the command receives
                // the filter value that was tapped.
                recognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // A tap raises this event and also runs the bound command. The event handler is
                // taken from root, so root must be set before this method runs.
                recognizer.Tapped += new EventHandler(root.ClearSearchBar);
                // FindAncestorBindingContext walks up to the first ancestor whose binding context
                // is a ContactsPageViewModel. This reaches the page's view model from inside a
                // template whose own context is the filter item.
                recognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "RemoveFromFilter",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ContactsPageViewModel))));
                close.GestureRecognizers.Add(recognizer);
                grid.Children.Add(close);
                return grid;
            }
        }
    }
}
