using GEOS.Models;
using GEOS.Models.DTO;
using GEOS.Models.TSM;
using GEOS.Models.TSM.InfoServices;
using GEOS.Models.TSM.Offers;
using GEOS.Models.TSM.Orders;
using GEOS.Models.TSM.Supervision;
using GEOS.Patterns;
using GEOS.Services;
using GEOS.Services.Connections;
using GEOS.Utils;
using GEOS.Views.TSM.Services.ModalPages;
using GEOS.Views.TSM.Services.ModalPages.UploadInfoToFirebase;
using GEOS.Views.TSM.Supervision;
using GEOS.Views.XamarinComponents;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.TSM.Services
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServicesManager : ContentPage
    {

    }
}
