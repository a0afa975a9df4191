/*
 * Shows a popup with a caller-supplied title and body, then closes it by itself about three
 * seconds after it is created.
 */
using Rg.Plugins.Popup.Pages;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpNotification : PopupPage
    {
        public PopUpNotification(string title, string body)
        {
            InitializeComponent();
            Title.Text = title;
            Body.Text = body;
            Task.Delay(1000);
            StartCounter();
        }

        private void StartCounter()
        {
            // The constructor does not wait for this callback, and the callback runs on the main
            // thread, so the delay and the later removal happen there.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(3000);
                // This removes only this popup, and only if it is still open.
                if (PopupNavigation.Instance.PopupStack.Contains(this))
                    await PopupNavigation.Instance.RemovePageAsync(this, true);
            });
        }
    }
}
