/*
 * Holds a module name filled in by Shell navigation from the "NameModule" query parameter, and
 * reads the impersonation preferences on construction to set IsImpersonate and, when it is true,
 * the ImpersonateUser label.
 */
using GEOS.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.Common
{
    [QueryProperty(nameof(NameModule), "NameModule")]
    public class UnfunctionalPageViewModel : BaseViewModel
    {
        private string _nameModule;
        public string NameModule
        {
            get { return _nameModule; }
            set { SetProperty(ref _nameModule, value); }
        }
        public UnfunctionalPageViewModel()
        {
            IsImpersonate = Preferences.Get("IsImpersonate", false);
            if (IsImpersonate)
            {
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }
        }
    }
}
