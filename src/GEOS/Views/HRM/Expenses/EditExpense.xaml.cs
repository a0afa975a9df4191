/*
 * Builds the expense-editing page: it sets the attachment list's item template in code, then binds
 * a new view model and forwards each appearance of the page to it.
 */
using DevExpress.XamarinForms.Scheduler;
using GEOS.Models;
using GEOS.Services;
using GEOS.ViewModels;
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;
using Font = Xamarin.Forms.Font;
using Point = Xamarin.Forms.Point;
using Thickness = Xamarin.Forms.Thickness;

namespace GEOS.Views.HRM.Expenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditExpense : ContentPage
    {
        private EditExpenseViewModel _viewModel;
        public EditExpense()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates CurrentAttachments.
            CurrentAttachments.ItemTemplate = CreateAttachmentTemplate();
            // The field and the binding context hold one instance, so the OnAppearing calls reach
            // the model the XAML is bound to.
            BindingContext = _viewModel = new EditExpenseViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, after the base handler.
            _viewModel.OnAppearing();
        }
    }
}
