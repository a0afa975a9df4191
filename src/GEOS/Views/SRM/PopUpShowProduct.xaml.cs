/*
 * Shows one product in a popup that is bound to itself, decoding its base64 photo before binding
 * so the XAML can read the product, image and close command.
 */
using System;
using System.IO;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GEOS.Models.SRM;
using Acr.UserDialogs;

namespace GEOS.Views.SRM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpShowProduct : PopupPage
    {
        public Command ClosePop { get; }
        public Articles Product { get; set; }
        public ImageSource ProductImage { get; set; }

        public PopUpShowProduct(Articles item, string photoContents)
        {
            InitializeComponent();

            Product = item;
            LoadPhoto(photoContents);

            ClosePop = new Command(PerformClosePop);

            // Set last because these plain properties raise no change notifications, so values
            // assigned afterward would not reach the view.
            BindingContext = this;
        }

        private void LoadPhoto(string contents)
        {
            if (string.IsNullOrEmpty(contents))
            {
                ProductImage = "empty.jpg";
            }
            else
            {
                var Base64Image = Convert.FromBase64String(contents);

                // The factory wraps the same decoded bytes in a new stream on every call.
                ProductImage = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(Base64Image);
                });
            }

            // Runs on both branches, dismissing the shared loading indicator.
            UserDialogs.Instance.HideLoading();
        }

        public void PerformClosePop()
        {
            // Removes the topmost popup without awaiting the returned task.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
