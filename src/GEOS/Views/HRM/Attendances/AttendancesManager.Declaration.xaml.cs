using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.Models.HRM.Attendances;
using GEOS.Services;
using GEOS.ViewModels.HRM.Attendances;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.HRM.Attendances
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttendancesManager : ContentPage
	{
		
	}
}
