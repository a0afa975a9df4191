/*
 * Shows one connector's properties in a drawer view and lets the user open that connector's
 * partner. The constructor copies a Connector_Properties object into the controls. Tapping an
 * image opens a full-screen popup. Tapping the partner reference searches for that connector and
 * loads the family, gender and colour translations. It then localizes and marks up the first
 * result and navigates the Shell to DrawerManager with the result serialized into the query
 * string. The translation sets and TwoLetterISO are cached fields filled by GetTranslations and
 * read by OpenConnector, so later partner taps reuse them.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using GEOS.Models;
using GEOS.Models.CCM;
using GEOS.Services;
using GEOS.ViewModels;
using GEOS.ViewModels.CCM;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.CCM.Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_ConnectorProperties : ContentView
    {
        private string ConnReference;
        /// <summary>
        /// Language key for the NameI18N lookups. Only GetTranslations sets it, after all three
        /// translation sets load; while it is null, OpenConnector translates no names.
        /// </summary>
        private string TwoLetterISO;

        private APIServices api;

        /// <summary>
        /// Translation sets cached for this view instance; OpenConnector fetches all three again
        /// whenever any one of them is still null.
        /// </summary>
        ConnectorFamilies FamiliesTraslated;
        EnumeratedResponse GendersTranslated;
        EnumeratedResponse ColorsTranslated;

        /// <summary>
        /// Taken from the first commercial image only; when true, every image tap is ignored.
        /// </summary>
        bool ImageIsEmpty;
        /// <summary>
        /// Blocks a second partner lookup while one is running; OpenConnector's finally block
        /// clears it.
        /// </summary>
        bool clicked;

        /// <summary>
        /// Reads CommercialImages[0], so the list needs at least one item; an empty list throws an
        /// index exception here.
        /// </summary>
        public View_ConnectorProperties(Connector_Properties connector)
        {
            api = new APIServices();

            InitializeComponent();

            // Hidden by default and shown further down only when the connector has a partner.
            partner_Section.IsVisible = false;

            ConnReference = connector.Reference;

            Carousel.ItemsSource = connector.CommercialImages;
            if (connector.CommercialImages[0].IsEmpty)
            {
                ImageIsEmpty = true;
            }

            // The carousel indicator appears only with two or more images; one image hides it.
            if (connector.CommercialImages.Count > 1)
            {
                IndicatorView.IsVisible = true;
            }
            else
            {
                IndicatorView.IsVisible = false;
            }

            family.Text = connector.Family;
            if (!string.IsNullOrEmpty(connector.SubFamily))
            {
                subFamily.Text = connector.SubFamily;
            }
            else
            {
                subFamily.Text = " ";
            }

            // A null colour leaves the picker with no selection.
            if (connector.Color != null)
            {
                colorField.SelectedItem = connector.Color;
            }

            switchSealed.IsToggled = connector.Sealed;
            if (connector.Sealed)
            {
                textSealed.Text = GEOS.Resources.AppResources.Yes;
            }
            else
            {
                textSealed.Text = GEOS.Resources.AppResources.No;
            }

            cavities.Text = connector.Cavities.ToString();

            gender.SelectedItem = connector.Gender;

            if (!string.IsNullOrEmpty(connector.Remarks))
            {
                remarks.Text = connector.Remarks;
            }

            if (connector.Partner != null)
            {
                partner_Text.Text = connector.Partner.Reference;
                partner_Section.IsVisible = true;
            }

            CancelledSection.IsVisible = connector.IsCanceled;
        }

        /// <summary>
        /// The sender must be a CachedImage; the popup gets the connector reference and the tapped
        /// image.
        /// </summary>
        async void Image_Tapped(object sender, EventArgs e)
        {
            if (!ImageIsEmpty)
            {
                CachedImage image = (CachedImage)sender;

                PopUp_FullScreenImage popUp_FullScreenImage = new PopUp_FullScreenImage(ConnReference, image, null);
                await PopupNavigation.Instance.PushAsync(popUp_FullScreenImage);
            }
        }

        /// <summary>
        /// The sender must be a Label. An empty reference, or a lookup already in flight, makes the
        /// tap do nothing.
        /// </summary>
        async void PartnerReference_Tapped(object sender, EventArgs e)
        {
            var reference = (sender as Label).Text;
            if (!string.IsNullOrEmpty(reference) && !clicked)
            {
                clicked = true;
                await OpenConnector(reference);
            }
        }

        /// <summary>
        /// Shows a loading dialog, searches for the reference and loads translations if needed. The
        /// first connector found is then localized, its colour icon and cancelled flag are set, and
        /// the Shell navigates to it; if the search yields nothing, an error alert appears instead.
        /// </summary>
        private async Task OpenConnector(string reference)
        {
            ConnectorsInfo connectorInfo = null;
            try
            {
                UserDialogs.Instance.ShowLoading(GEOS.Resources.AppResources.Loading);

                connectorInfo = await api.GetSearchOfConnectors(reference);

                // GetTranslations handles its own errors and may navigate back with "..", but
                // OpenConnector still goes on to the finally block below.
                if (FamiliesTraslated == null || GendersTranslated == null || ColorsTranslated == null)
                {
                    await GetTranslations();
                }
            }
            catch (Exception ex)
            {
                // When the search itself throws, connectorInfo stays null, so the finally block
                // ends in the error alert.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
            }
            finally
            {
                // Reset here so the next partner tap works, whatever happened above.
                clicked = false;

                // Only the first connector of the search result is used from here on.
                if (connectorInfo != null && connectorInfo.Connectors.Count > 0)
                {
                    //Family Translated
                    if (FamiliesTraslated != null && TwoLetterISO != null && connectorInfo.Connectors[0].Family != null)
                    {
                        // Families are matched by Id, and the loop stops at the first match,
                        // whether or not its subfamilies match.
                        foreach (FamilyTranslated familyTranslated in FamiliesTraslated.Families)
                        {
                            if (familyTranslated.Id == connectorInfo.Connectors[0].Family.Id)
                            {
                                // A family that lacks the chosen language key keeps its server
                                // name. The "en" fallback below is checked only against the first
                                // family.
                                if (familyTranslated.NameI18N.ContainsKey(TwoLetterISO))
                                {
                                    connectorInfo.Connectors[0].Family.Name = familyTranslated.NameI18N[TwoLetterISO];
                                }

                                // Nothing to translate below when the connector has no subfamily
                                // or the family lists none.
                                if (connectorInfo.Connectors[0].SubFamily == null || familyTranslated.Subfamilies == null)
                                {
                                    break;
                                }
                                foreach (Subfamily subfamilyTranslated in familyTranslated.Subfamilies)
                                {
                                    if (subfamilyTranslated.Id == connectorInfo.Connectors[0].SubFamily.Id && subfamilyTranslated.NameI18N.ContainsKey(TwoLetterISO))
                                    {
                                        connectorInfo.Connectors[0].SubFamily.Name = subfamilyTranslated.NameI18N[TwoLetterISO];
                                        break;
                                    }
                                }

                                break;
                            }
                        }
                    }


                    //Gender Properties
                    if (connectorInfo.Connectors[0].Gender != null)
                    {
                        // If no translation has been loaded, no gender properties are set; a
                        // gender without the chosen language key keeps its server name. Only
                        // the first enumerated set is searched, and the id 1 maps to the male icon
                        // while every other id gets the female icon.
                        Value value = GendersTranslated != null && TwoLetterISO != null ? GendersTranslated.Enumerated[0].Values.Where(g => g.Id == connectorInfo.Connectors[0].Gender.Id).FirstOrDefault() : null;
                        if (value != null)
                        {
                            connectorInfo.Connectors[0].GenderProperties = new EnumeratedItem() { Id = value.Id, Namel18N = value.NameI18N.ContainsKey(TwoLetterISO) ? value.NameI18N[TwoLetterISO] : connectorInfo.Connectors[0].Gender.Name, ImagePath = value.Id == 1 ? "ic_connMale.png" : "ic_connFemale.png" };
                        }
                    }
                    else
                    {
                        // A connector with no gender gets a blank placeholder with Id 0, an empty
                        // name and no icon.
                        connectorInfo.Connectors[0].GenderProperties = new EnumeratedItem() { Id = 0, Namel18N = "", ImagePath = "" };
                    }


                    //Color Properties
                    if (connectorInfo.Connectors[0].Color != null)
                    {
                        // The ColorsTranslated lookup carries the same null case as the gender
                        // lookup. An unmatched id, or a colour without the chosen language key,
                        // keeps the server name but still goes through the icon check below.
                        Value value = ColorsTranslated != null && TwoLetterISO != null ? ColorsTranslated.Enumerated[0].Values.Where(c => c.Id == connectorInfo.Connectors[0].Color.Id).FirstOrDefault() : null;
                        if (value != null && value.NameI18N.ContainsKey(TwoLetterISO))
                        {
                            connectorInfo.Connectors[0].Color.Name = value.NameI18N[TwoLetterISO];
                            // Matched by Id, so this writes back the same Id.
                            connectorInfo.Connectors[0].Color.Id = value.Id;
                        }


                        // Ids 17 and 12 put an icon file into HtmlColor in place of a colour: 17
                        // gives ic_color_multicolor.png and 12 gives ic_color_transparent.png, and
                        // HaveColor is false. Any other id keeps its server HtmlColor and sets
                        // HaveColor to true.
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

                    // Status is dereferenced without a null check, so the search result must carry
                    // one.
                    if (connectorInfo.Connectors[0].Status.Id == 59) // CANCELLED STATUS
                    {
                        connectorInfo.Connectors[0].IsCanceled = true;
                    }

                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(connectorInfo.Connectors[0]);
                    // Keeps the JSON as a single ConnectorString query value. "#" is
                    // percent-encoded, while "&", "?", "=" and "+" become Special(...) markers;
                    // for example "a=b" turns into "aSpecial(:equal;)b".
                    json = json.Replace("#", "%23").Replace("&", "Special(amp;)").Replace("?", "Special(0x3F)").Replace("=", "Special(:equal;)").Replace("+", "Special(/plus;)");

                    await Shell.Current.GoToAsync("DrawerManager?ConnectorString=" + json);
                }
                else
                {
                    // Reached when the search threw, returned null, or found no connectors; only
                    // this branch hides the loading dialog.
                    await Application.Current.MainPage.DisplayAlert(GEOS.Resources.AppResources.Error, $"The connector tapped is empty, please contact the support!", GEOS.Resources.AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        /// <summary>
        /// Fetches the families, then enumerated sets 94 and 95 into the gender and colour fields,
        /// one after another; a failure stops the later calls.
        /// </summary>
        private async Task GetTranslations()
        {
            try
            {
                FamiliesTraslated = await api.GetTranslatedConnectorFamilies();

                GendersTranslated = await api.GetEnumerated(94);

                ColorsTranslated = await api.GetEnumerated(95);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
                await PopupNavigation.Instance.PushAsync(popUpNoConnection);
            }
            finally
            {
                // If any set is missing, because a call failed or returned null, the Shell goes
                // back one page and TwoLetterISO keeps its old value.
                if (FamiliesTraslated == null || GendersTranslated == null || ColorsTranslated == null)
                {
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    // Uses the current UI culture's two-letter language, so "fr-FR" gives "fr". If
                    // the first family has no "fr" name, "en" is used for every lookup.
                    TwoLetterISO = Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
                    if (!FamiliesTraslated.Families[0].NameI18N.ContainsKey(TwoLetterISO))
                    {
                        TwoLetterISO = "en";
                    }
                }
            }
        }
    }
}
