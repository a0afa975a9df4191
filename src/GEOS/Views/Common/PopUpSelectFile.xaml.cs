/*
 * Popup page that binds a view model built from a file-button visibility flag and, when its close
 * button is clicked, drops the caller's attachment-message subscription before removing itself
 * from the popup stack.
 */
using GEOS.Models;
using GEOS.ViewModels.Common;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSelectFile : PopupPage
    {
        private PopUpSelectFileViewModel _vm;

        private BaseViewModel MessagingReciever_ViewModel;

        public PopUpSelectFile(BaseViewModel messagingReciever_viewmodel, bool fileBtnVisible)
        {
            InitializeComponent();
            BindingContext = _vm = new PopUpSelectFileViewModel(fileBtnVisible);
            // Kept only so the close handler can name this receiver when unsubscribing.
            MessagingReciever_ViewModel = messagingReciever_viewmodel;
        }

        private void CloseButton_Clicked(object sender, System.EventArgs e)
        {
            // Removes this receiver's AttachmentITEM subscription under this message name, so it
            // gets no further attachment messages after the popup closes.
            MessagingCenter.Unsubscribe<AttachmentITEM>(MessagingReciever_ViewModel, "AttachmentReturnedFrom_PopUpSelectFile");
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
