/*
 * Shows a grid of links. When a reference label in the grid is tapped, it searches the server for
 * that connector and localizes its family, subfamily, gender and colour names. It then navigates
 * to the DrawerManager route with the connector serialized as JSON in the query string.
 * GetTranslations fetches the translation tables and keeps them in fields for later taps, and it
 * also sets the language key TwoLetterISO, which gates every name lookup. A clicked flag stops
 * repeated taps from starting overlapping searches while one is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GEOS.Models.CCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.CCM;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using GEOS.Models;
using Xamarin.Forms.PlatformConfiguration;
using DevExpress.XamarinForms.DataGrid;
using Newtonsoft.Json.Converters;
using Plugin.FirebasePushNotification;

namespace GEOS.Views.CCM.Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_ConnectorLinks : ContentView
    {
        private APIServices api;
        /// <summary>
        /// These hold the family, gender and colour tables cached after GetTranslations has filled
        /// all three. While any of them is null, the next tap fetches all three again.
        /// </summary>
        private ConnectorFamilies FamiliesTraslated;
        private EnumeratedResponse GendersTranslated;
        private EnumeratedResponse ColorsTranslated;
        /// <summary>
        /// This is the language key for NameI18N lookups. It stays null until GetTranslations
        /// succeeds, and while it is null the family, gender and colour lookups yield nothing.
        /// </summary>
        private string TwoLetterISO;

        /// <summary>
        /// Set when a tap starts a search and cleared in the finally block of OpenConnector, so
        /// taps during a running search are ignored.
        /// </summary>
        private bool clicked;
        public View_ConnectorLinks(List<Link> links)
        {
            api = new APIServices();

            InitializeComponent();

            grid_links.ItemsSource = links;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The label's text is the connector reference, and an empty label does nothing.
            string connectorReference = (sender as Label).Text;

            if (!String.IsNullOrEmpty(connectorReference) && !clicked)
            {
                clicked = true;
                await OpenConnector(connectorReference);
            }
        }

        private async Task OpenConnector(string reference)
        {
            ConnectorsInfo connectorInfo = null;
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                // Searches by reference alone, with every other filter null and the last argument
                // 0. Only Connectors[0] of the result is used below.
                ConnectorsInfo CI = await api.GetSearchOfConnectors(reference, null, null, null, null, null, null, null, 0);
                connectorInfo = CI;

                // Translations are fetched only when a table is missing, so once all three are
                // loaded, later taps reuse the cached tables.
                if (FamiliesTraslated == null || GendersTranslated == null || ColorsTranslated == null)
                {
                    await GetTranslations();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                PopUpNoConnection noConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(noConnection);
            }
            finally
            {
                //Este codigo se ejecutara SIEMPRE :)
                clicked = false;
                // This also runs after an exception. If the search failed, connectorInfo is still
                // null, so the else branch shows the empty-connector alert after the no-connection
                // popup.
                if (connectorInfo != null && connectorInfo.Connectors.Count > 0)
                {
                    if (FamiliesTraslated != null && TwoLetterISO != null && connectorInfo.Connectors[0].Family != null)
                    {
                        foreach (FamilyTranslated family in FamiliesTraslated.Families)
                        {
                            if (family.Id == connectorInfo.Connectors[0].Family.Id)
                            {
                                // A family without TwoLetterISO keeps its server name, since the
                                // language check in GetTranslations looks only at the first family.
                                if (family.NameI18N.ContainsKey(TwoLetterISO))
                                    connectorInfo.Connectors[0].Family.Name = family.NameI18N[TwoLetterISO];
                                // Si la subfamilia no es null y la familia proveniente de la traducción no es nula (la familia no tiene subfamilias)
                                if (connectorInfo.Connectors[0].SubFamily != null && family.Subfamilies != null)
                                {
                                    foreach (Subfamily subfamily in family.Subfamilies)
                                    {
                                        // Subfamilies are matched by id only inside the family
                                        // already matched above.
                                        if (subfamily.Id == connectorInfo.Connectors[0].SubFamily.Id)
                                        {
                                            if (subfamily.NameI18N.ContainsKey(TwoLetterISO))
                                                connectorInfo.Connectors[0].SubFamily.Name = subfamily.NameI18N[TwoLetterISO];
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }

                    if (connectorInfo.Connectors[0].Gender != null)
                    {
                        // Genders and colours come back as one enumeration, so only Enumerated[0]
                        // is searched. An unknown id leaves GenderProperties unset; a gender or
                        // colour without the chosen language key keeps its server name.
                        Value gender = TwoLetterISO == null ? null : GendersTranslated.Enumerated[0].Values.Where(g => g.Id == connectorInfo.Connectors[0].Gender.Id).FirstOrDefault();
                        // The image depends only on the id: id 1 gets the male icon and any other
                        // found id gets the female icon.
                        if (gender != null)
                            connectorInfo.Connectors[0].GenderProperties = new EnumeratedItem() { Id = gender.Id, Namel18N = gender.NameI18N.ContainsKey(TwoLetterISO) ? gender.NameI18N[TwoLetterISO] : connectorInfo.Connectors[0].Gender.Name, ImagePath = gender.Id == 1 ? "ic_connMale.png" : "ic_connFemale.png" };
                    }
                    else
                        connectorInfo.Connectors[0].GenderProperties = new EnumeratedItem() { Id = 0, Namel18N = "", ImagePath="" };

                    if (connectorInfo.Connectors[0].Color != null)
                    {
                        Value color = TwoLetterISO == null ? null : ColorsTranslated.Enumerated[0].Values.Where(c => c.Id == connectorInfo.Connectors[0].Color.Id).FirstOrDefault();
                        // Name and Id are overwritten only when the colour is found and has the
                        // language key. Otherwise the server values stay.
                        if (color != null && color.NameI18N.ContainsKey(TwoLetterISO))
                        {
                            connectorInfo.Connectors[0].Color.Name = color.NameI18N[TwoLetterISO];
                            connectorInfo.Connectors[0].Color.Id = color.Id;
                        }

                        // Id 17 puts the multicolor icon in HtmlColor and id 12 the transparent
                        // icon, and both are flagged as having no plain colour. Every other id is
                        // marked HaveColor.
                        if (connectorInfo.Connectors[0].Color.Id == 17 || connectorInfo.Connectors[0].Color.Id == 12)
                        {
                            connectorInfo.Connectors[0].Color.HtmlColor = connectorInfo.Connectors[0].Color.Id == 17 ? "ic_color_multicolor.png" : "ic_color_transparent.png";
                            connectorInfo.Connectors[0].Color.IsTransparentOrMulticolor = true;
                            connectorInfo.Connectors[0].Color.HaveColor = false;
                        }
                        else
                        {
                            connectorInfo.Connectors[0].Color.IsTransparentOrMulticolor = false;
                            connectorInfo.Connectors[0].Color.HaveColor = true;
                        }
                    }

                    // Status id 59 sets IsCanceled, and other ids leave it untouched.
                    if (connectorInfo.Connectors[0].Status.Id == 59)
                    {
                        connectorInfo.Connectors[0].IsCanceled = true;
                    }

                    var connString = JsonConvert.SerializeObject(connectorInfo.Connectors[0]);
                    // Characters that have meaning inside a URI query (#, &, ?, =, +) are replaced
                    // so the JSON stays one ConnectorString value. For example, {"a":"x=y"}
                    // becomes {"a":"xSpecial(:equal;)y"}. Whatever reads ConnectorString receives
                    // the JSON with these substitutions in place.
                    connString = connString.Replace("#", "%23").Replace("&", "Special(amp;)").Replace("?", "Special(0x3F)").Replace("=", "Special(:equal;)").Replace("+", "Special(/plus;)");

                    // Navigation goes through Shell routing, and the connector travels only as
                    // this query parameter.
                    await Shell.Current.GoToAsync("DrawerManager?ConnectorString=" + connString);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, "The connector tapped is empty, please contact the support!", AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Fetches the three translation tables in order and then picks the language key. Callers
        /// rely on the fields it sets, since it returns nothing.
        /// </summary>
        private async Task GetTranslations()
        {
            try
            {
                FamiliesTraslated = await api.GetTranslatedConnectorFamilies();
                // Genders and colours come from the same enumerated endpoint, requested with ids
                // 94 and 95.
                GendersTranslated = await api.GetEnumerated(94);
                ColorsTranslated = await api.GetEnumerated(95);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                PopUpNoConnection noConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(noConnection);
            }
            finally
            {
                // If any table is null, it goes back one page and leaves TwoLetterISO as it was,
                // so the caller's lookups that need the key are skipped.
                if (FamiliesTraslated == null || GendersTranslated == null || ColorsTranslated == null)
                {
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                    // Only the first family is checked for the language. For example, culture
                    // de-DE gives "de", and if Families[0] has no "de" name then every lookup uses
                    // "en".
                    if (!FamiliesTraslated.Families[0].NameI18N.ContainsKey(TwoLetterISO))
                    {
                        TwoLetterISO = "en";
                    }
                }
            }
        }

    }
}
