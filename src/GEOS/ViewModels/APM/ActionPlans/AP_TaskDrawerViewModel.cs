/*
 * Drives a task detail page laid out as a drawer of four sections: Information, Comments,
 * Attachments and Change Logs. The constructor builds the drawer items with Information
 * preselected, creates the Information view and shows it. Tapping a drawer item runs
 * PerformDrawerItemTapped, which calls AdjustDrawer to move the selection colour and icon, swaps
 * the content, and sets the drawer title to the item's name if nothing failed. A loading dialog
 * covers the whole switch.
 */
namespace GEOS.ViewModels.APM.ActionPlans
{
    using GEOS.Models;
    using GEOS.ViewModels.Common;
    using Microsoft.AppCenter.Crashes;
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using GEOS.Views.APM.ActionPlans.Task_DrawerViews;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Rg.Plugins.Popup.Services;
    using GEOS.Views;
    using System.Net.Http;
    using DevExpress.XamarinForms.Editors;
    using Acr.UserDialogs;
    using GEOS.Resources;

    public class AP_TaskDrawerViewModel : BaseViewModel
    {
        /// <summary>
        /// Created once in the constructor and kept, so returning to the Information section reuses
        /// the same view instead of building another.
        /// </summary>
        ContentView InformationSection;
        private Command drawerItemTapped;

        public AP_TaskDrawerViewModel()
        {
            this.FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            this.DueDate = DateTime.Now;

            // Ids must stay unique and match the switch in PerformDrawerItemTapped; every Source
            // ends in "blue" or "gray" because AdjustDrawer replaces the last four characters.
            this.DrawerItems = new ObservableCollection<DrawerItem>()
            {
                new DrawerItem() { Id = 0, Name = Resources.AppResources.Information, Source = "ic_conn_prop_blue", IsSelected = true, ColorHTML = "#00509F" },
                new DrawerItem() { Id = 1, Name = Resources.AppResources.Comments, Source = "ic_drawer_comments_gray", IsSelected = false, ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 2, Name = Resources.AppResources.Attachments, Source = "ic_conn_attach_gray", IsSelected = false, ColorHTML = "#FF747474" },
                new DrawerItem() { Id = 3, Name = Resources.AppResources.ChangeLogs, Source = "ic_drawer_changeLog_gray", IsSelected = false, ColorHTML = "#FF747474" },
            };

            this.DrawerTitle = AppResources.Information;
            // ContentView and the cached field point to the same instance, and the view receives
            // this view model in its constructor.
            this.ContentView = this.InformationSection = new View_APTask_Information(this);
            this.IsVisible = true;
        }
        public void OnAppearing()
        {
            this.IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (this.IsImpersonate)
            {
                this.ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", string.Empty);
            }
        }

        /// <summary>
        /// Drawwer item tapped
        /// </summary>
        /// <param name="item">Selected item</param>
        private async void PerformDrawerItemTapped(DrawerItem item)
        {
            // Tapping the section already shown does nothing: no loading dialog and no redraw.
            if (!item.IsSelected)
            {
                UserDialogs.Instance.ShowLoading(Resources.AppResources.Loading);
                await Task.Delay(50);

                bool allOk = true;

                try
                {
                    // AdjustDrawer handles its own exceptions, so the catch below mainly sees
                    // failures from the content swap or from AdjustDrawer's own alert or
                    // navigation.
                    await this.AdjustDrawer(item.Id);      // Adjust drawer

                    switch (item.Id)
                    {
                        case 0: // Information
                            // Queued to the main thread, so the assignment may run after the title
                            // below has already changed.
                            Device.BeginInvokeOnMainThread(() => ContentView = InformationSection);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // The App Center report is awaited before the alert, so the user sees the
                    // message only after the error data has been gathered.
                    Crashes.TrackError(e, await this.SendDataToAppCenter());
                    allOk = false;
                    await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, Resources.AppResources.Error_TryAgainOrContactSupport, Resources.AppResources.Ok);
                }



                // The title follows the tapped item only when no exception reached the catch
                // above.
                if (allOk)
                    this.DrawerTitle = item.Name;

                // The loading dialog stays up a further 250 ms and is hidden whether or not an
                // error occurred.
                await Task.Delay(250);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Adjust the selection color and image.
        /// </summary>
        /// <param name="idSelected">Id selected item</param>
        private async Task AdjustDrawer(int idSelected)
        {
            // The inner catch shows an alert, reports to App Center and navigates back one level;
            // the outer finally adds a 150 ms pause in every case, including after that
            // navigation.
            try
            {
                try
                {
                    foreach (var item in this.DrawerItems)
                    {
                        if (item.Id == idSelected)
                        {
                            item.IsSelected = true;
                            item.ColorHTML = "#00509F";
                            // Replaces the last four characters with "blue":
                            // "ic_drawer_comments_gray" becomes "ic_drawer_comments_blue". A
                            // Source shorter than four characters makes Substring throw, which the
                            // catch below handles.
                            item.Source = item.Source.Substring(0, item.Source.Length - 4) + "blue";
                        }
                        else
                        {
                            // Only the item that was selected is reset, so items that were already
                            // unselected are not rewritten.
                            if (item.IsSelected)
                            {
                                item.IsSelected = false;
                                item.ColorHTML = "#FF747474";
                                // The same four-character swap in reverse: "ic_conn_prop_blue"
                                // becomes "ic_conn_prop_gray".
                                item.Source = item.Source.Substring(0, item.Source.Length - 4) + "gray";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert(Resources.AppResources.Error, Resources.AppResources.Error_TryAgainOrContactSupport, Resources.AppResources.Ok);
                    Crashes.TrackError(ex, await this.SendDataToAppCenter());
                    await Shell.Current.GoToAsync("..");
                }
            }
            finally
            {
                await Task.Delay(150);
            }
        }


        #region ATTRIBUTES

        private bool _isVisible;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        private ContentView _contentView;

        public ContentView ContentView
        {
            get
            {
                return _contentView;
            }
            set
            {
                SetProperty(ref _contentView, value);
            }
        }

        private string _drawerTitle;

        public string DrawerTitle
        {
            get
            {
                return _drawerTitle;
            }
            set
            {
                SetProperty(ref _drawerTitle, value);
            }
        }

        private ObservableCollection<DrawerItem> _drawerItems;

        public ObservableCollection<DrawerItem> DrawerItems
        {
            get
            {
                return _drawerItems;
            }
            set
            {
                SetProperty(ref _drawerItems, value);
            }
        }

        public string FormatDate { get; set; }

        private DateTime _dueDate;

        public DateTime DueDate
        {
            get
            {
                return _dueDate;
            }
            set
            {
                SetProperty(ref _dueDate, value);
            }
        }

        #endregion



        #region COMMANDS

        public ICommand DrawerItemTapped
        {
            get
            {
                if (this.drawerItemTapped == null)
                {
                    // Typed command: the tapped DrawerItem arrives as the command parameter;
                    // created on first read and cached.
                    this.drawerItemTapped = new Command<DrawerItem>(PerformDrawerItemTapped);
                }

                return this.drawerItemTapped;
            }
        }

        #endregion
    }
}
