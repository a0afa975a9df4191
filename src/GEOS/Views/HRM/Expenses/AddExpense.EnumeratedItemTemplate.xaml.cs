/*
 * Builds the item template for drop-down lists on the expense-entry page, as part of the page
 * class. Each item shows an icon and a text label side by side. Font size and text colour come
 * from named resources, which are looked up first in the page's resources and then in the
 * application's resources.
 */
using System.Web.Services.Description;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Grid;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = GEOS.ViewModels.Color;
// ignore ambiguity warning (variable colors with Color in xaml)

namespace GEOS.Views.HRM.Expenses
{
    [QueryProperty(nameof(ExpenseParam), nameof(ExpenseParam))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddExpense : ContentPage
    {
        private ClientToBillUcViewModel ClientToBill = new ClientToBillUcViewModel();
        private KnowledgeFileListUcViewModel PJList = new KnowledgeFileListUcViewModel();

        public AddExpense()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The factory lambda runs once for each item shown, so every item gets its own grid, image
        /// and label. The bindings read ImagePath and Namel18N from that item's binding context.
        /// </summary>
        private DataTemplate CreateEnumeratedItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // One fixed row 33 units high holds a 50-unit column for the icon, and the text
                // column takes the remaining width.
                var grid = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = 33 } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 50 },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var image = new Image
                {
                    WidthRequest = 23.5,
                    HeightRequest = 23.5,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                image.SetBinding(Image.SourceProperty, nameof(EnumeratedItem.ImagePath));
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                // The resource lookups run inside the factory, so they happen each time an item is
                // created. The casts need the resources to hold a double and a
                // Xamarin.Forms.Color, or an InvalidCastException is thrown at that point.
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = (double)LookupStaticResource("dropDownItemFontSize"),
                    TextColor = (Xamarin.Forms.Color)LookupStaticResource("TextBoxsColor"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }

        /// <summary>
        /// A key in the page's own Resources takes precedence over an application-wide resource
        /// with the same key.
        /// </summary>
        private object LookupStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // This line is reached when the page has no dictionary or the key is not in it.
            return Application.Current.Resources[key];
        }
    }

}
