/*
 * Shows a job's spare parts in a list and keeps that list in step with messages from other
 * screens. The constructor fills PartsToDisplay from the given parts, or shows the empty panel,
 * then subscribes to the "AddParts_Services" and "RemovePart_Services" messages. Added parts get
 * their server ids by reading the job again for Plant and PartNumber, and are appended to both
 * Parts and PartsToDisplay. Removed parts are dropped from both lists. Any failure shows an alert
 * and sends a "reload" message on "UpdateJobInfo". Success hides the loading dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System.Web;
using System.ComponentModel;
using Rg.Plugins.Popup.Services;
using Font = Xamarin.Forms.Font;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using GEOS.ViewModels.Common;

namespace GEOS.Views.TSM.Services.DrawerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Job_Parts : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Used only to read the busy status, so that navigation and the edit popup are skipped
        /// while busy.
        /// </summary>
        GEOS.ViewModels.Common.BaseViewModel BaseViewModel;
        public Command<Models.TSM.Orders.Parts_FindService> PartClicked { get; }

        string Plant;
        string PartNumber;

        /// <summary>
        /// The full list passed in, zero-quantity parts included, so it can hold more items than
        /// PartsToDisplay.
        /// </summary>
        List<Models.TSM.Orders.Parts_FindService> Parts;
        private ObservableCollection<Models.TSM.Orders.Parts_FindService> _partsToDisplay;
        public ObservableCollection<Models.TSM.Orders.Parts_FindService> PartsToDisplay
        {
            set
            {
                _partsToDisplay = value;
                // The caller name is "PartsToDisplay", so bindings refresh when the whole
                // collection is replaced. Item adds and removes notify through the
                // ObservableCollection itself.
                NotifyPropertyChanged();
            }
            get
            {
                return _partsToDisplay;
            }
        }

        public View_Job_Parts(string plant, string partNumber, List<Models.TSM.Orders.Parts_FindService> parts, string TwoLetterISO)
        {
            InitializeComponent();

            BaseViewModel = new GEOS.ViewModels.Common.BaseViewModel();

            Plant = plant;
            PartNumber = partNumber;

            Parts = parts;

            // PartsToDisplay is still null at this point, so the inner check passes and the list
            // is built whenever parts is non-empty.
            if (parts != null && parts.Count > 0)
            {
                if (PartsToDisplay == null || PartsToDisplay.Count == 0)
                {
                    LoadPartsToDisplay(TwoLetterISO);
                }
            }
            else
            {
                Visible_NoParts.IsVisible = true;
                Visible_HaveParts.IsVisible = false;

                // Empty collections are set so that later messages can Add and Remove without
                // hitting null.
                PartsToDisplay = new ObservableCollection<Models.TSM.Orders.Parts_FindService>();
                Parts = new List<Models.TSM.Orders.Parts_FindService>();
            }

            PartClicked = new Command<Models.TSM.Orders.Parts_FindService>(PerformPartClicked);

            // Lets the XAML bind to PartsToDisplay and PartClicked on this view.
            BindingContext = this;

            MessagingCenter.Subscribe<List<Models.TSM.Orders.SparePartsToDisplay>>(this, "AddParts_Services",
                async (s) =>
                {

                    await AddSpareParts(s); 
                    
                });

            MessagingCenter.Subscribe<Models.TSM.Orders.Parts_FindService>(this, "RemovePart_Services",
                 async  (s) =>
                    {

                        await RemoveSparePart(s);

                });

        }

        async Task AddSpareParts(List<Models.TSM.Orders.SparePartsToDisplay> parts)
        {
            // The empty panel is swapped out before parts arrive, so new items become visible.
            if (Visible_NoParts.IsVisible)
            {
                Visible_NoParts.IsVisible = false;
                Visible_HaveParts.IsVisible = true;
            }
            var success = true;
            try
            {
                // The job is read again for the ids the server gave the new parts, which edit and
                // delete need.
                List<Models.TSM.Orders.Parts_FindService> served = (await new GEOS.Services.APIServices().TS_FindService(Plant, PartNumber)).Services[0].Parts;
                foreach (Models.TSM.Orders.SparePartsToDisplay d in parts)
                {
                    Models.TSM.Orders.Parts_FindService p = new Models.TSM.Orders.Parts_FindService
                    {                 
                        Id = served.FindLast(s => s.ArticleId == d.ID).Id,
                        Reference = d.Reference,
                        DescriptionTranslated = d.Description,
                        Quantity = d.Quantity,
                        ImageSource = d.ImageSource
                    };


                    PartsToDisplay.Add(p);
                    Parts.Add(p);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GEOS.Resources.AppResources.Error, GEOS.Resources.AppResources.Error_TryAgainOrContactSupport, GEOS.Resources.AppResources.Ok);
                MessagingCenter.Send("reload", "UpdateJobInfo");
                success = false;
            }
            finally
            {
                if (success)
                {
                    // After the adds, Parts can only be empty if the message carried no parts and
                    // the job had none.
                    if (Parts.Count == 0)
                    {
                        Visible_NoParts.IsVisible = true;
                        Visible_HaveParts.IsVisible = false;
                       
                    }
                    // A short pause comes before the loading dialog is hidden.
                    await Task.Delay(100);
                    UserDialogs.Instance.HideLoading();
                }
            }
            
        }

        async Task RemoveSparePart(Models.TSM.Orders.Parts_FindService partToRemove)
        {
            var success = true;
            try
            {
                // The same object received in the message is removed from both lists. List Remove
                // returns false rather than throwing when the item is absent.
                PartsToDisplay.Remove(partToRemove);
                Parts.Remove(partToRemove);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GEOS.Resources.AppResources.Error, GEOS.Resources.AppResources.Error_TryAgainOrContactSupport, GEOS.Resources.AppResources.Ok);
                MessagingCenter.Send("reload", "UpdateJobInfo");
                success = false;
            }
            finally
            {
                if (success)
                {
                    await Task.Delay(100);
                    UserDialogs.Instance.HideLoading();
                }
            }
            
        }

        void LoadPartsToDisplay(string TwoLetterISO)
        {
            PartsToDisplay = new ObservableCollection<Models.TSM.Orders.Parts_FindService>();

            foreach (Models.TSM.Orders.Parts_FindService part in Parts)
            {
                // Parts with zero or negative quantity are left out of the display but stay in
                // Parts.
                if (part.Quantity > 0)
                {
                    // Takes the translation keyed by the two-letter language code. If that code is
                    // missing from DescriptionI18N, or there is no I18N map, the existing
                    // translated text is kept.
                    part.DescriptionTranslated = part.DescriptionI18N != null && part.DescriptionI18N.ContainsKey(TwoLetterISO) ? part.DescriptionI18N[TwoLetterISO] : part.DescriptionTranslated;
                    // When there is no image, the URL takes Reference and Image.Name URL-encoded
                    // as one string, so the slash is escaped. For example, "A1" and "x.png" become
                    // "A1%2fx.png". The image is cached for one hour.
                    part.ImageSource = part.ImageSource != null ? part.ImageSource : new UriImageSource() { Uri = new Uri("https://images.parts-catalog.example/GEOS/Images.aspx?Filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(part.Reference + "/" + part.Image.Name)), CacheValidity = TimeSpan.FromHours(1) };

                    PartsToDisplay.Add(part);
                }

            }
            // Empty and filled panels are toggled so that exactly one of them shows, based on how
            // many parts passed the quantity filter.
            if (PartsToDisplay.Count > 0)
            {
                Visible_NoParts.IsVisible = false;
                Visible_HaveParts.IsVisible = true;
            }
            else
            {
                Visible_NoParts.IsVisible = true;
                Visible_HaveParts.IsVisible = false;
            }

        }

        private async void ButtonNew_Clicked (object sender, EventArgs e)
        {
            if (BaseViewModel.GetBusyStatus() != BusyStatus.Busy)
            {
                // Plant and PartNumber go into the route query string as they are, without
                // escaping.
                await Shell.Current.GoToAsync($"AddSparePartPage?Plant={Plant}&PartNumber={PartNumber}");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void PerformPartClicked(Models.TSM.Orders.Parts_FindService part)
        {
            // The edit popup gets the tapped part and the plant. It opens only when the view model
            // is not busy.
            if (BaseViewModel.GetBusyStatus() != BusyStatus.Busy)
            {
                var partSelectedPopUp = new GEOS.Views.TSM.Services.PopUp_EditPart(part, Plant);

                await PopupNavigation.Instance.PushAsync(partSelectedPopUp, true);
            }
        }
    }

}
