using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Services.Repository;
using GEOS.Views.Office;
using Rg.Plugins.Popup.Extensions;
using System.Net.Http;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactsPage : ContentPage
	{

	}
}
