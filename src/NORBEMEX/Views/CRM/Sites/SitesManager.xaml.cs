/*
 * Page that toggles between a map panel and a site panel, and on returning to the map broadcasts
 * the user's stored coordinates through a messenger.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORBEMEX.Helpers.Constants;
using NORBEMEX.Helpers.ModalAlerts;
using SkiaSharp;
using DevExpress.XamarinForms.Editors;
using NORBEMEX.ViewModels.CRM.Sites;
using NORBEMEX.Views.CRM.Sites;
using NORBEMEX.Message;
using Xamarin.Essentials;
using NORBEMEX.Service;
using NORBEMEX.Models.CRM;
using static NORBEMEX.Models.ReportingFilter;

namespace NORBEMEX.Views.CRM.Sites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesManager : ContentPage
    {
        bool autoSuggestSearchBoxActivated = false;

        public SitesManager()
        {
            InitializeComponent();
        }

        void BackToHomeMapButton(System.Object sender, System.EventArgs e)
        {
            // Showing the map and filter box and hiding the site panel puts the page back in its
            // map state before the position is sent.
            vw_Maps_1.IsVisible = true;
            vw_Site.IsVisible = false;
            CbxEdit_Filter.IsVisible = true;
            Device.BeginInvokeOnMainThread(() =>

            {
                // The Position is tagged "Center" through ParticularType and is built from
                // Global.UserLatitude and Global.UserLongitude converted to doubles.
                Messenger.Default.Send(new ObjectMessage<Position>()
                {
                    ParticularType = "Center",
                    Content = new Position(Convert.ToDouble(Global.UserLatitude), Convert.ToDouble(Global.UserLongitude))
                });
            });
        }
    }
}
