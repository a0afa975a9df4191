/*
 * Xamarin.Forms page that builds its own view model, uses it as the binding context, and hands
 * each appearance of the page to the view model's asynchronous OnAppearing.
 */
using GEOS.ViewModels.HRM.Expenses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Expenses;

/// <summary>
/// Interaction logic for ExpenseManager.xaml
/// </summary>
[XamlFilePath("Views\\HRM\\Expenses\\ExpenseManager.xaml")]
public partial class ExpenseManager : ContentPage
{
    private ExpenseManagerViewModel _viewModel;
    public ExpenseManager()
    {
        InitializeComponent();
        // The same instance is kept in the field so OnAppearing reaches the bound view model.
        BindingContext = _viewModel = new ExpenseManagerViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
       await _viewModel.OnAppearing();
    }
}
