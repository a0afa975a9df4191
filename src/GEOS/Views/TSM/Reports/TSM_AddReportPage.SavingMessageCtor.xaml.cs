/*
 * Sets up the add-report page: the constructor gives a new view model the page's Navigation, marks
 * it busy, and hands each boolean from its "IsSavingCalled" messages to SavingMessageCenter. The
 * page also builds an icon-and-label item template in code.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.TSM.Reports;
using GEOS.Models;

namespace GEOS.Views.TSM.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TSM_AddReportPage : ContentPage
    {
        // Permissions...
        Task<PermissionStatus> _TaskPermissionStatus;

        // View Model
        TSM_AddReportViewModel viewmodel;

        /// <summary>
        /// Constructor...
        /// </summary>
        public TSM_AddReportPage()
        {
            InitializeComponent();
            // The same view model instance serves both as the binding source and as the
            // code-behind field.
            BindingContext = viewmodel = new TSM_AddReportViewModel(Navigation);
            viewmodel.IsBusy = true;

            // Register Messages...
            MessagingCenter.Subscribe<TSM_AddReportViewModel, bool>(this, "IsSavingCalled", (sender, arg) =>
            {
                // The subscription is keyed to this page and the sender type, so only messages
                // published by a TSM_AddReportViewModel with a bool argument arrive here.
                SavingMessageCenter(arg);
            });

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        private void SavingMessageCenter(bool arg)
        {
        }

        /// <summary>
        /// Item template showing an item's icon next to its localized name.
        /// </summary>
        private DataTemplate CreateEnumeratedItemTemplate()
        {
            // The factory runs once per item, so each item gets its own grid, image and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(4, 2, 4, 2) };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28) });
                // The fixed 28-wide first column matches the 28-high row, giving the icon a square
                // cell, and the label takes the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image();
                image.SetBinding(Image.SourceProperty, "ImagePath");
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, "Namel18N");
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }
    }
}
