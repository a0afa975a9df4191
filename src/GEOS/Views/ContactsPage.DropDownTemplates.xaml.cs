/*
 * Builds the item templates for two drop-down lists on the contacts page. The company template
 * lays out a flag image and an abbreviation label side by side in a one-row, two-column grid. The
 * choice-list template used for positions and departments shows one centered name label. Both
 * templates bind to properties of each list item.
 */
using DevExpress.XamarinForms.Navigation;
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace GEOS.Views
{
    public partial class ContactsPage : ContentPage
    {
        #region Methods

        #region Initialization

        /// <summary>
        /// Шаблон элемента списка компаний
        /// </summary>
        private DataTemplate CreateCompanyItemTemplate()
        {
            // The factory lambda runs once for each displayed item, so every item gets its own
            // Grid and controls; a single view instance cannot belong to several parents.
            return new DataTemplate(() =>
            {
                var rows = new RowDefinitionCollection
                {
                    new RowDefinition{Height=30},
                };
                var cols = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{Width=30},
                    new ColumnDefinition{Width=GridLength.Star},
                };

                var layout = new Grid
                {
                    RowDefinitions = rows,
                    ColumnDefinitions = cols,

                    Padding = new Thickness(4, 2, 4, 2),
                };

                // The 27.5-unit image fits inside the fixed 30-unit first column and the 30-unit
                // row.
                var imageFlag = new Image()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 27.5,
                    WidthRequest = 27.5,
                };
                // The binding path is resolved against each item's binding context, so every row
                // shows the flag for that item's CountryISO2 value.
                imageFlag.SetBinding(Image.SourceProperty, new Binding("CountryISO2"));

                layout.Children.Add(imageFlag);

                var labelCompany = new Label()
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                labelCompany.SetBinding(Label.TextProperty, new Binding("Abbreviation"));

                // Column 1 is the star column, which takes the width left after the 30-unit flag
                // column; without this call the label would sit in column 0 on top of the image.
                Grid.SetColumn(labelCompany, 1);
                layout.Children.Add(labelCompany);

                return layout;
            });
        }

        /// <summary>
        /// Шаблон элемента списка выбора (должности, отделы)
        /// </summary>
        private DataTemplate CreateEnumeratedItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var rows = new RowDefinitionCollection
                {
                    new RowDefinition{Height=30},
                    new RowDefinition{Height=GridLength.Auto},
                };

                // No column definitions are given, so the grid has a single column that spans the
                // full width.
                var layout = new Grid
                {
                    RowDefinitions = rows,

                    Padding = new Thickness(2),
                    RowSpacing = 1,
                };

                var labelName = new Label()
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                labelName.SetBinding(Label.TextProperty, new Binding("Namel18N"));

                // The label spans the fixed 30-unit row and the Auto row, so it is centered over
                // their combined height; the Auto row has no child of its own.
                Grid.SetRowSpan(labelName, 2);
                layout.Children.Add(labelName);

                return layout;
            });
        }

        #endregion Initialization
        #endregion Methods
    }
}
