// Stand-in for Xamarin.CommunityToolkit (not served here): LocalizationResourceManager.
// Holds the app's ResourceManager (AppResources) and the chosen culture, gives a translated text
// by key through its indexer, and raises PropertyChanged when the culture changes so that every
// binding made by TranslateExtension (path "[key]") reads its text again.
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Xamarin.CommunityToolkit.Helpers
{
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        static readonly LocalizationResourceManager current = new LocalizationResourceManager();

        ResourceManager resourceManager;
        CultureInfo currentCulture = CultureInfo.CurrentUICulture;

        LocalizationResourceManager()
        {
        }

        public static LocalizationResourceManager Current => current;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The culture in which texts are read. Setting it refreshes every translated binding.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get => currentCulture;
            set
            {
                currentCulture = value ?? CultureInfo.CurrentUICulture;
                // A null name tells the bindings that every property changed, the indexer too.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        /// <summary>
        /// The text stored under the key in the culture chosen, or null when there is none.
        /// </summary>
        public string this[string text]
        {
            get
            {
                if (resourceManager == null || string.IsNullOrEmpty(text))
                {
                    return null;
                }

                return resourceManager.GetString(text, currentCulture);
            }
        }

        public void Init(ResourceManager resource)
        {
            resourceManager = resource;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public void SetCulture(CultureInfo language) => CurrentCulture = language;
    }
}
