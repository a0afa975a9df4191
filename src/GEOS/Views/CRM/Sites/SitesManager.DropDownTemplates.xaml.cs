/*
 * Builds the cells for the country and sales-owner drop-down lists in code instead of XAML, with
 * one LoadDataTemplate method per item type, each returning a Grid. FindStaticResource gives those
 * templates their colours and font sizes. It first searches the parentValues array held by each
 * template and then the application's resources. CountryItemTemplate is split over two partial
 * declarations, one holding its builder and one its fields.
 */
using System.Collections.Generic;
using System.Web;
using DevExpress.XamarinForms.CollectionView;
using GEOS.Models;
using GEOS.Models.CRM;
using GEOS.ViewModels.CRM.Sites;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CRM.Sites
{
    public partial class SitesManager : ContentPage
    {
        /// <summary>
        /// Returns the match from the first parent in array order whose Resources has the key, then
        /// tries Application.Current.Resources. If neither has it, it throws KeyNotFoundException.
        /// A null parentValues goes straight to the application lookup.
        /// </summary>
        private static object FindStaticResource(object[] parentValues, string key)
        {
            if (parentValues != null)
            {
                foreach (var parent in parentValues)
                {
                    // Entries that are not VisualElements are skipped rather than failing.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private sealed partial class CountryItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // One fixed 33-unit row, with a 50-unit column for the 30-wide image and a star
                // column that gives the label the remaining width.
                grid.RowDefinitions.Add(new RowDefinition { Height = 33 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center
                };
                // Bindings use property paths only, so they resolve against each item's
                // BindingContext.
                image.SetBinding(Image.SourceProperty, nameof(Countri.Image));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                label.SetBinding(Label.TextProperty, nameof(Countri.Name));
                // A resource of another type throws InvalidCastException here.
                label.TextColor = (Color)FindStaticResource(parentValues, "TextBoxsColor");
                label.FontSize = (double)FindStaticResource(parentValues, "dropDownItemFontSize");
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            }
        }

        private sealed class SalesOwnerItemTemplate
        {
            internal object[] parentValues;
            internal SitesManager root;

            public SalesOwnerItemTemplate()
            {
            }

            internal object LoadDataTemplate()
            {
                // An auto-height row sizes to the label plus its 10-unit padding.
                var grid = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } }
                };

                var label = new Label();
                label.SetBinding(Label.TextProperty, nameof(SalesOwner.FullName));
                label.TextColor = (Color)FindStaticResource(parentValues, "TextBoxsColor");
                label.FontSize = (double)FindStaticResource(parentValues, "dropDownItemFontSize");
                label.Padding = new Thickness(10);
                grid.Children.Add(label);

                return grid;
            }
        }

        private sealed partial class CountryItemTemplate
        {
            /// <summary>
            /// Must be assigned before LoadDataTemplate runs, because the resource lookups read it.
            /// </summary>
            internal object[] parentValues;
            internal SitesManager root;

            public CountryItemTemplate()
            {
            }
        }
    }
}
