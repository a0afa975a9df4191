/*
 * Xamarin.Forms page that builds its own AP_AddTaskViewModel, binds to it, and forwards every
 * appearance to that view model.
 */
using GEOS.ViewModels.APM.ActionPlans;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.APM.ActionPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AP_AddTask : ContentPage
    {
        private AP_AddTaskViewModel _vm;
        public AP_AddTask()
        {
            InitializeComponent();
            // The same instance serves as binding source and OnAppearing target.
            BindingContext = _vm = new AP_AddTaskViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}
