/*
 * Builds in code the item template for a warehouse drop-down. Each item is a one-row grid with a
 * fixed warehouse icon on the left and a label bound to the item's Name on the right. The label's
 * font size and colour come from a resource lookup that checks the page's resources before the
 * application's.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.SRM;
using GEOS.Services;
using GEOS.ViewModels.SRM;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.SRM
{
    public partial class PurchaseOrdersManager : ContentPage
    {
        #region - - -     Members     - - -
        private List<RecievingItemsFilter> recievingItemsFilterList;

        #endregion

        private DataTemplate CreateWarehouseItemTemplate()
        {
            // The factory runs once per displayed item, so each item gets its own grid, image and
            // label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(3, -2.5, 0, -2.5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
                // The Auto column shrinks to the 25-unit icon, and the Star column gives the rest
                // of the width to the name.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var warehouseImage = new Image
                {
                    Source = "ic_warehouse",
                    WidthRequest = 25,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(warehouseImage, 0);
                grid.Children.Add(warehouseImage);

                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)FindStaticResource("dropDownItemFontSize"),
                    TextColor = (Color)FindStaticResource("TextBoxsColor"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // The binding path resolves against each item's BindingContext. Items without a
                // Name property show empty text.
                nameLabel.SetBinding(Label.TextProperty, nameof(WarehousePicker.Name));
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                return grid;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page-level entries take precedence. The application dictionary's indexer throws when
            // the key exists in neither.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

    }
}
