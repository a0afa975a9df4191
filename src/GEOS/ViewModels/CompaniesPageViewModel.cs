/*
 * Loads the company list from the API service on first appearance and turns each record with
 * IsCompany == 1 into a display item with a cached logo, a flag resource name and a business type
 * name in the UI language. It then publishes them as groups: an "All" group followed by one group
 * per continent. CompaniesByContinent stays null until a load gets both responses, and OnAppearing
 * uses that null to choose between loading and just resetting the selection. The SelectedIndex
 * setter moves the IsSelected flag from the previous group to the chosen one. Tap commands confirm
 * with the user before opening the phone dialer or the maps app, and the calendar command passes
 * the company abbreviations as JSON to the calendar route.
 */
namespace GEOS.ViewModels
{
	using Acr.UserDialogs;
	using Rg.Plugins.Popup.Services;
	using System;
	using System.Windows.Input;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using GEOS.ViewModels.Common;
	using GEOS.Models;
	using GEOS.Services;
	using GEOS.Resources;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using Microsoft.AppCenter.Crashes;
	using Xamarin.Essentials;
	using Xamarin.CommunityToolkit.Helpers;
	using GEOS.Views;
	using DevExpress.XamarinForms.Core.Themes;
	using Newtonsoft.Json;

	public class CompaniesPageViewModel : BaseViewModel
	{
		#region Designer Methods

		APIServices api;
		/// <summary>
		/// Raw response of the last load, kept after the list is built so the calendar tap can read
		/// the company abbreviations again.
		/// </summary>
		public CompaniesModel AllCompanies;
        /// <summary>
        /// Business type enumeration; the values of its first entry carry the translated names in
        /// NameI18N, keyed by two-letter language code.
        /// </summary>
        EnumeratedResponse BusinessTypes;

        public ObservableCollection<GroupedCompaniesViewModel> _companiesByContinent;
		private ObservableCollection<CompaniesItem> _companyList;
		/// <summary>
		/// Sentinel meaning no group is selected; the SelectedIndex setter touches no group for
		/// this value.
		/// </summary>
		const int UnselectedIndex = -1;
		private int selectedIndex;
		private bool isVisible;

		/// <summary>
		/// Only the collection and the two tap commands are set up here; nothing is fetched until
		/// OnAppearing.
		/// </summary>
		public CompaniesPageViewModel()
		{
			api = new APIServices();
			CompanysList = new ObservableCollection<CompaniesItem>();
			MakePhoneCall = new Command<string>(PerformMakePhoneCall);
			OpenLocation = new Command<CompaniesItem>(PerformOpenLocation);
		}
		#endregion

		public async void OnAppearing()
		{
			// Data loads until a load has succeeded; later appearances just clear the group
			// selection so the list is not fetched twice.
			if (CompaniesByContinent == null)
			{
				IsVisible=false;
				await LoadCommand();
			}
			else
			{
				foreach (var it in CompaniesByContinent)
				{
					if (it.IsSelected)
					{
						it.IsSelected = false;
					}
				}
			}
			if (CompaniesByContinent == null)
				return;
			// The field is reset directly, not through the property, so the setter does not touch
			// the old index. After a first load the field still holds its default 0, and without
			// this reset SelectedIndex = 0 would return early and mark no group. Example: group 2
			// was selected, the loop clears it, the field becomes -1, and SelectedIndex = 0 then
			// marks only group 0.
			selectedIndex = UnselectedIndex;
			SelectedIndex = 0;
		}

		private Command calendarTapped;
		public ICommand CalendarTapped => calendarTapped ?? (calendarTapped = new Command(PerformCalendarTapped));
		/// <summary>
		/// Acts only while a successful response is kept. It collects the abbreviations of company
		/// records, serialises them (e.g. ["AB","CD"]) and passes the JSON as the JsonCompanies
		/// query parameter of the CalendarPage route.
		/// </summary>
		private async void PerformCalendarTapped()
		{
			if (AllCompanies != null && AllCompanies.success)
			{
				UserDialogs.Instance.ShowLoading(AppResources.Loading);
				// The short await lets the loading indicator appear before the loop and the
				// navigation run.
				await Task.Delay(50);
				List<string> AbreviationOfCompaniesFiltered = new List<string>();
				foreach (var item in AllCompanies.Companies)
				{
					//Check if is Company and not a branch office
					if (item.IsCompany == 1)
						AbreviationOfCompaniesFiltered.Add(item.Abbreviation);
				}
				string AbreviationOfCompaniesFiltered_JSON = Newtonsoft.Json.JsonConvert.SerializeObject(AbreviationOfCompaniesFiltered);
				await Shell.Current.GoToAsync($"CalendarPage?JsonCompanies=" + AbreviationOfCompaniesFiltered_JSON);
			}
		}

        /// <summary>
        /// Fetches the companies and then the business type enumeration; a failure in either shows
        /// the no-connection popup and reports the error to App Center. The finally block builds
        /// the list only when both results are non-null, so a failed call leaves
        /// CompaniesByContinent null and the next OnAppearing tries again. The loading indicator is
        /// hidden in every case.
        /// </summary>
        private async Task LoadCommand()
		{
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            try
            {
				AllCompanies = await api.CompaniesInfo();
                BusinessTypes = await api.GetEnumerated(60);
            }
			catch (Exception ex)
			{
				PopUpNoConnection popUpNoConnection = new(null, null, ex);
				await PopupNavigation.Instance.PushAsync(popUpNoConnection, true);
				Crashes.TrackError(ex, await SendDataToAppCenter());
			}
			finally
			{
                if (AllCompanies != null && BusinessTypes != null)
                {
                    // Must run before the loop: it sets TwoLetterISO, which the business type
                    // lookup below uses as the NameI18N key.
                    Get2LettersISO();
                    // Logo height is 60% of the page width, e.g. a page 400 units wide gives 240.
                    double Width = Application.Current.MainPage.Width * 0.6;
                    foreach (var company in AllCompanies.Companies)
                    {
                        //Check if is Company and not a branch office
                        if (company.IsCompany == 1)
                        {
                            string address = $"https://api.teltarex.example/GEOS/Images.aspx?filepath=/TeltarexSites/{company.Id}.png";
                            var image = new UriImageSource
                            {
                                Uri = new Uri(address)
                            };
                            // A downloaded logo is reused from the image cache for one hour before
                            // it is fetched again.
                            image.CacheValidity = TimeSpan.FromHours(1);

                            // The flag name is the ISO code with a "flag_" prefix, e.g. "ES"
                            // becomes "flag_ES". The business type is the NameI18N entry of the
                            // first enumerated value whose Id matches the company's, or null when
                            // none matches.
                            CompanysList.Add(new CompaniesItem
                            {
                                Image_Source = image,
                                HeightImage = Width,
                                Id = company.Id,
                                Abbreviation = company.Abbreviation,
                                RegisteredName = company.RegisteredName,
                                RegisteredNumber = company.RegisteredNumber,
                                Address = company.Address,
                                City = company.City,
                                Zipcode = company.Zipcode,
                                State = company.State,
                                Country = company.Country,
                                CountryISO2 = "flag_" + company.CountryISO2,
                                Continent = company.Continent,
                                Phone = company.Phone,
                                BusinessTypeTranslated = BusinessTypes.Enumerated[0].Values.Where(b => b.Id == company.BusinessType.Id).Select(b => b.NameI18N[TwoLetterISO]).FirstOrDefault(),
                            });
                        }
                    }

                    DisplayCompanies();

                    // IsVisible becomes true only on a successful load, after a short pause once
                    // the groups are published.
                    await Task.Delay(200);
                    IsVisible = true;
                }

                UserDialogs.Instance.HideLoading();
			}
		}

		/// <summary>
		/// Index 0 is always the "All" group holding the whole list, followed by one group per
		/// continent Iso2 code. Sorting by continent name before grouping fixes the group order,
		/// because grouping keeps the order in which keys first appear: companies in Europe (EU)
		/// and Asia (AS) yield All, AS, EU.
		/// </summary>
		public void DisplayCompanies()
		{
			ObservableCollection<GroupedCompaniesViewModel> ObsBindingCompaniesByContinent = new ObservableCollection<GroupedCompaniesViewModel>();
			
			ObsBindingCompaniesByContinent.Add(new GroupedCompaniesViewModel(AppResources.All, CompanysList));
			foreach (var companies3 in from contry in CompanysList
									   orderby contry.Continent.Name
									   group contry by contry.Continent.Iso2 into contryGroup
									   select contryGroup)
			{
				ObsBindingCompaniesByContinent.Add(new GroupedCompaniesViewModel(companies3.Key, companies3));
			}
			// Once this collection is published, OnAppearing stops loading and only resets the
			// selection.
			CompaniesByContinent = ObsBindingCompaniesByContinent;
		}

		public Command MakePhoneCall { get; }
		/// <summary>
		/// Tap handler for a phone number: it asks for confirmation, and only a Yes reaches
		/// CallToNumber.
		/// </summary>
		public void PerformMakePhoneCall(string number)
		{
			// While the status is Busy, taps are ignored.
			if (GetBusyStatus() == BusyStatus.Busy)
				return;
			UserDialogs.Instance.Confirm(new ConfirmConfig()
			{
				Message = AppResources.WantCall + " " + number + " ?",
				OkText = AppResources.Yes,
				CancelText = AppResources.No,
				OnAction = (confirmed) =>
				{
					if (confirmed)
					{
						CallToNumber(number);
					}
				}
			});
		}

		/// <summary>
		/// PhoneDialer.Open throws when the device cannot place calls, for example a device without
		/// telephony; the error is shown to the user and reported to App Center.
		/// </summary>
		public async void CallToNumber(string number)
		{
			try
			{
				PhoneDialer.Open(number);
			}
			catch (Exception ex)
			{
				await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error, please contact support!", AppResources.Ok);
				Crashes.TrackError(ex, await SendDataToAppCenter());
			}
		}

		public Command OpenLocation { get; }
		/// <summary>
		/// Same confirm-then-act flow as the phone tap, with the company abbreviation in the
		/// question; a Yes opens the maps app.
		/// </summary>
		public void PerformOpenLocation(CompaniesItem company)
		{
			// While the status is Busy, taps are ignored.
			if (GetBusyStatus() == BusyStatus.Busy)
				return;
			
			UserDialogs.Instance.Confirm(new ConfirmConfig()
			{
				Message = AppResources.WantOpenLocation + " " + company.Abbreviation + " ?",
				OkText = AppResources.Yes,
				CancelText = AppResources.No,
				OnAction = (confirmed) =>
				{
					if (confirmed)
					{
						OpenMap(company);
					}
				}
			});
		}

		/// <summary>
		/// Builds a placemark from the stored address parts so the platform maps app can look up
		/// the address; failures are shown and reported as in CallToNumber.
		/// </summary>
		public async void OpenMap(CompaniesItem company)
		{
			var placemark = new Placemark
			{
				CountryName = company.Country,
				PostalCode = company.Zipcode,
				Locality = company.City,
				Thoroughfare = company.Address
			};
			try
			{
				await placemark.OpenMapsAsync();
			}
			catch (Exception ex)
			{
				await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error, please contact support!", AppResources.Ok);
				Crashes.TrackError(ex, await SendDataToAppCenter());
			}
		}

        #region Data Processing Methods
        // converts the current culture to a two letter ISO language name in order to be able to apply the 'NameI18N' properly
        // in case the language is not in the list
        private void Get2LettersISO()
        {
            // current culture 2-letter Language Name
            TwoLetterISO =
                LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
            // checks if the value is in the available values in 'NameI18N'
            if (!BusinessTypes.Enumerated[0].Values[0].NameI18N.ContainsKey(TwoLetterISO))
            {
                // For a culture such as de-DE the code is "de"; only the first value's NameI18N is
                // checked, and if it has no "de" key every lookup uses English.
                TwoLetterISO = "en"; // overrides the 2-letter Language Name
            }
        }
        #endregion

        #region Get/Set
        /// <summary>
        /// Null until a load succeeds, which is the test OnAppearing relies on.
        /// </summary>
        public ObservableCollection<GroupedCompaniesViewModel> CompaniesByContinent
		{
			get
			{
				return _companiesByContinent;
			}
			set
			{
				SetProperty(ref _companiesByContinent, value);
			}
		}
		public ObservableCollection<CompaniesItem> CompanysList
		{
			get
			{
				return _companyList;
			}
			set
			{
				SetProperty(ref _companyList, value);
			}
		}
		/// <summary>
		/// Moves the IsSelected flag: a change from 1 to 3 clears group 1 and sets group 3. The
		/// group list must be loaded and the index in range, except for UnselectedIndex, which
		/// touches no group.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}
			set
			{
				if (selectedIndex == value)
					return;
				if (selectedIndex != UnselectedIndex)
					CompaniesByContinent[selectedIndex].IsSelected = false;
				SetProperty(ref selectedIndex, value);
				if (selectedIndex != UnselectedIndex)
					CompaniesByContinent[selectedIndex].IsSelected = true;
			}
		}
		/// <summary>
		/// Set false before the first load and true after the list is built.
		/// </summary>
		public bool IsVisible {
			get { return isVisible; }
			set { SetProperty(ref isVisible, value); }
		}
		#endregion
	}
}
