/*
 * Base class for the view models: it supplies property-change notification through SetProperty and
 * holds per-page user state (user and employee ids, impersonation, busy flag, language, title).
 * GetUserID, GetIDEmployee and GetShiftsUser fill that state from SecureStorage, each reporting
 * failures with an alert and SendDataToAppCenter's username. It also offers formatting helpers and
 * a tap throttle in GetBusyStatus. A pair of text-escaping helpers completes it;
 * InfoCustomerViewModel applies the decoding one to JSON received as a query value.
 */
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Resources;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.Common
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        string title = string.Empty;

        int userID;

        int iDEmployee;

        string impersonateUser;

        bool isImpersonate;

        bool isBusy;

        private string twoLetterISO;

        /// <summary>
        /// The company blue (#00509F) that the view models colouring tabs, filters and balances
        /// set in their constructors; BlueTeltarex is the same colour under the name the search
        /// pages use.
        /// </summary>
        protected Color BlueCompany;

        protected Color BlueTeltarex;

        public BaseViewModel()
        {
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one, using the
        /// type's default equality. Otherwise it stores the value, runs onChanged, then raises
        /// PropertyChanged for the calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public string TimeSpanToString(TimeSpan timeSpan)
        {
            // The sign is written apart from the whole hours, so -1:30 gives "-01:30", -0:10 gives
            // "-00:10" and 1:05 gives "01:05".
            int hours = Math.Abs((int)timeSpan.TotalHours);
            int minutes = Math.Abs(timeSpan.Minutes);
            return (timeSpan < TimeSpan.Zero ? "-" : "") + string.Format("{0:00}:{1:D2}", hours, minutes);
        }

        /// <summary>
        /// The name in the TwoLetterISO language, or the first name held when that language has
        /// none.
        /// </summary>
        protected string NameInLanguage(Dictionary<string, string> names) =>
            names.ContainsKey(TwoLetterISO) ? names[TwoLetterISO] : names.Values.FirstOrDefault();

        /// <summary>
        /// Builds the property set passed with Crashes.TrackError, holding the single key
        /// "Username". The value is the stored user name, a fixed "empty" text when none is stored,
        /// or an empty string when reading storage throws; in that case the error is also tracked
        /// and an alert shown.
        /// </summary>
        public async Task<Dictionary<string, string>> SendDataToAppCenter()
        {
            string username = "";
            try
            {
                string infoStored = await SecureStorage.GetAsync("UserInfo");

                if (!string.IsNullOrEmpty(infoStored))
                {
                    UserInfo userInfo = JsonConvert.DeserializeObject<UserInfo>(infoStored);
                    if (!string.IsNullOrEmpty(userInfo.UserName))
                    {
                        username = userInfo.UserName;
                    }
                    else
                    {
                        username = "SecurateStorage empty.";
                    }
                }
                else
                {
                    username = "SecurateStorage empty.";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }

            return new Dictionary<string, string>
            {
                { "Username", username },
            };
        }

        /// <summary>
        /// Maps a payment-method id to a short key. Two ids share "card", and any unlisted id gives
        /// an empty string.
        /// </summary>
        protected string ReturnPaymentMethod(int id)
        {
            switch (id)
            {
                case 1538:
                    return "coins";
                case 1539:
                case 1548:
                    return "card";
                case 1549:
                    return "transfer";
                case 1624:
                    return "card_company";
                case 1714:
                    return "voucher";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Works as a tap throttle. The first call sets IsBusy, returns 1 and starts a timer that
        /// clears IsBusy two seconds later; the callback returns false, so it runs once. Calls made
        /// while IsBusy is set return 0 and do not restart the timer.
        /// </summary>
        public int GetBusyStatus()
        {
            if (IsBusy)
            {
                return 0;
            }
            IsBusy = true;

            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                IsBusy = false;
                return false;
            });

            return 1;
        }

        /// <summary>
        /// Whole numbers get group separators and no decimals; others get two decimals, using the
        /// current culture. For example, 1234.0 gives "1,234" and 1234.5 gives "1,234.50" under an
        /// English culture.
        /// </summary>
        protected string ConvertIsDecimalOrNot(double value)
        {
            string number;

            if ((value % 1) == 0)
                number = value.ToString("#,##0");
            else
                number = value.ToString("N2");

            return number;
        }

        /// <summary>
        /// With nothing stored, IDEmployee keeps its previous value. Text that is not a number
        /// throws, leading to the alert and a tracked error.
        /// </summary>
        protected async Task GetIDEmployee()
        {
            try
            {
                string idEmployee = await SecureStorage.GetAsync("IDEmployee");
                if (!string.IsNullOrEmpty(idEmployee))
                {
                    IDEmployee = Convert.ToInt32(idEmployee);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error loading your employee Id, please contact support! 'support.one@helpdesk.example' or 'support.two@helpdesk.example'", AppResources.Ok);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        /// <summary>
        /// A missing value becomes 0, because Convert.ToInt32 maps null to 0. Non-numeric text goes
        /// to the alert path.
        /// </summary>
        protected async Task GetUserID()
        {
            try
            {
                string idUser = await SecureStorage.GetAsync("UserID");
                UserID = Convert.ToInt32(idUser);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error loading your user Id, please contact support! 'support.one@helpdesk.example' or 'support.two@helpdesk.example'", AppResources.Ok);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
        }

        /// <summary>
        /// Returns the stored shifts sorted by Name. It returns null when nothing is stored or the
        /// JSON cannot be read, after showing an alert.
        /// </summary>
        protected async Task<List<ShiftClass>> GetShiftsUser()
        {
            List<ShiftClass> Shifts = null;

            try
            {
                string shiftString = await SecureStorage.GetAsync("Json_UserShifts");

                List<ShiftClass> auxShifts = JsonConvert.DeserializeObject<List<ShiftClass>>(shiftString);
                Shifts = auxShifts.OrderBy(s => s.Name).ToList();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Error loading your shifts, please contact support! 'support.one@helpdesk.example' or 'support.two@helpdesk.example'", AppResources.Ok);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }

            return Shifts;
        }

        /// <summary>
        /// Returns true only when the image downloads to a non-empty stream. Any exception,
        /// including from streams that cannot report their Length, yields false.
        /// </summary>
        protected async Task<bool> UriImageSourceIsValid(UriImageSource imageSource)
        {
            try
            {
                Stream stream = await imageSource.GetStreamAsync(CancellationToken.None);
                if (stream != null && stream.Length > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reverses ReplaceSpecialCharactersToSerialize and also turns "/r" and "/n" into real line
        /// breaks. It rewrites a slash before a quote as a backslash escape, so the text can be
        /// parsed as JSON.
        /// </summary>
        protected string ReplaceSpecialCharactersToDeserialize(string text)
        {
            string aux = text.Replace("Special(amp;)", "&").Replace("%23", "#").Replace("Special(0x3F)", "?").Replace("Special(:equal;)", "=").Replace("Special(/plus;)", "+").Replace("/r", "\r").Replace("/n", "\n")
                .Replace("/\"", "\\\"");
            return aux;
        }

        public string ReplaceSpecialCharactersToSerialize(string text)
        {
            // None of the markers contains '#', '&', '?', '=' or '+'. The later replacements
            // therefore never alter a marker inserted by an earlier one.
            return text.Replace("#", "%23").Replace("&", "Special(amp;)").Replace("?", "Special(0x3F)").Replace("=", "Special(:equal;)").Replace("+", "Special(/plus;)");
        }

        public int UserID
        {
            get => userID;
            set => SetProperty(ref userID, value);
        }

        public int IDEmployee
        {
            get => iDEmployee;
            set => SetProperty(ref iDEmployee, value);
        }

        public string ImpersonateUser
        {
            get => impersonateUser;
            set => SetProperty(ref impersonateUser, value);
        }

        public bool IsImpersonate
        {
            get => isImpersonate;
            set => SetProperty(ref isImpersonate, value);
        }

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public string TwoLetterISO
        {
            get => twoLetterISO;
            set => SetProperty(ref twoLetterISO, value);
        }

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }
    }
}
