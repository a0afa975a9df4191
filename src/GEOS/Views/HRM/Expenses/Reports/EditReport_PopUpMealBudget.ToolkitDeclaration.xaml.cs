using GEOS.Functions;
using GEOS.Services;
using GEOS.Models.HRM;

using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms.Xaml;
using GEOS.ViewModels.HRM.Expenses.Reports;

namespace GEOS.Views.HRM.Expenses.Reports
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditReport_PopUpMealBudget : PopupPage
	{
	}
}
