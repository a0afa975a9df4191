/*
 * Builds the expense-report editing page: the constructor creates an EditReportViewModel, passing
 * it this page and the report data, and uses it as the binding context. Each time the page
 * appears, a loading overlay is shown, and the page waits briefly when the view model already
 * holds data. Two static factories build drop-down row templates in code: one shows a flag image
 * beside a company abbreviation, the other a single name label.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Services;
using GEOS.ViewModels.HRM.Expenses.Reports;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using ZXing;

namespace GEOS.Views.HRM.Expenses.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditReport : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and used as the page's binding context; ValeId reads its
        /// DataShow property.
        /// </summary>
        EditReportViewModel viewModel;

        ReportseItem expenses;

        public EditReport(ReportseItem expenses, List<string> listA, ExpenseTypesItem expenseType, ListCurrenciesItem listCurrenciesItem)
        {
            InitializeComponent();
            // The same instance is both kept in the field and set as BindingContext, so XAML
            // bindings and code-behind share one view model.
            BindingContext = viewModel = new EditReportViewModel(this, expenses, listA, expenseType, listCurrenciesItem);

            this.expenses = expenses;


        }
        protected async override void OnAppearing()
        {
            // The overlay is shown before the await, so it is visible during any delay.
            loadModal.IsVisible = true;
            // Awaited before base.OnAppearing, so the base call runs only after ValeId completes,
            // about 500 ms later when DataShow is set.
            await ValeId();
            base.OnAppearing();
        }
        async Task ValeId()
        {

            // The null-conditional covers both a null viewModel and a null DataShow; in either
            // case the method returns without delay.
            if (viewModel?.DataShow != null)
            {
                await Task.Delay(500);
            }
        }

        static DataTemplate CreateCompanyItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // One 40-unit row, with a fixed 50-unit column for the flag and the remaining
                // width for the abbreviation.
                var grid = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = 40 } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 50 },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var flag = new Image
                {
                    WidthRequest = 35,
                    HeightRequest = 35,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(flag, 0);
                // The image source binds directly to the item's CountryISO2 value.
                flag.SetBinding(Image.SourceProperty, nameof(CompaniesItem.CountryISO2));
                grid.Children.Add(flag);

                var abbreviation = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                abbreviation.SetBinding(Label.TextProperty, nameof(CompaniesItem.Abbreviation));
                // Dynamic resources let the colour and font size follow later changes to these
                // resource keys.
                abbreviation.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
                Grid.SetColumn(abbreviation, 1);
                abbreviation.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
                grid.Children.Add(abbreviation);

                return grid;
            });
        }

        static DataTemplate CreateEnumeratedItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = 35 } }
                };

                var name = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Bound by property name, so items should expose Namel18N.
                name.SetBinding(Label.TextProperty, nameof(EnumeratedItem.Namel18N));
                name.SetDynamicResource(Label.TextColorProperty, "TextBoxsColor");
                name.SetDynamicResource(Label.FontSizeProperty, "dropDownItemFontSize");
                grid.Children.Add(name);

                return grid;
            });
        }

    }
}
