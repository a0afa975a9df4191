/*
 * A popup view model that lets the user choose one target and then opens the matching screen for a
 * referenced item. The constructor takes a dictionary of keys, the selectable items and a language
 * code. Pressing an item makes it the only selected one. The open button closes the popup, shows a
 * loading dialog and calls one GoTo method based on the item's Name and Option. The SCM, PCM
 * article, module and component methods fetch data from APIServices, translate names into the
 * current language (falling back to "en"), serialize the result to JSON and navigate through Shell
 * with it in the query string. On an exception they report to App Center and show the
 * no-connection popup instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.Scheduler;
using GEOS.Models;
using GEOS.Models.CCM;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.Views;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GEOS.ViewModels.Common
{
	public class PopUpOpenWithViewModel : BaseViewModel
	{
		#region Variables
		private APIServices api;
		/// <summary>
		/// Read by key: "Reference" in the SCM, article, component and ECOS methods, and
		/// "TemplateId" and "TypeId" in the module method.
		/// </summary>
		private Dictionary<string, string> Data;
		/// <summary>
		/// Base address opened in the system browser, with the reference added as a ref query
		/// parameter.
		/// </summary>
		private string ECOS_url = "https://catalog.example";
		#endregion

		#region Properties
		public List<OpenWithClass> Items { get; set; }
		#endregion

		#region Commands
		public Command<OpenWithClass> ItemPressed { get; }
		private Command openButtonPressed;
		#endregion

		#region Constructors
		public PopUpOpenWithViewModel(Dictionary<string, string> data, List<OpenWithClass> itemsList, string twoLetterISO)
		{
			api = new APIServices();
			Data = data;
			Items = new List<OpenWithClass>(itemsList);
			TwoLetterISO = twoLetterISO;
			ItemPressed = new Command<OpenWithClass>(PerformItemPressed);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Keeps a single selection by clearing every selected item before marking the pressed one.
		/// A new choice also clears any earlier "nothing selected" error.
		/// </summary>
		private void PerformItemPressed(OpenWithClass itemPressed)
		{
			foreach (OpenWithClass item in Items)
			{
				if (item.IsSelected)
				{
					item.IsSelected = false;
				}
			}
			itemPressed.IsSelected = true;

			if (HasError)
			{
				HasError = false;
			}
		}

		/// <summary>
		/// This is async void because the command calls it directly, so exceptions thrown outside
		/// the GoTo methods' own catch blocks are not returned to a caller.
		/// </summary>
		private async void PerformOpenButtonPressed()
		{
			// A Busy status ignores the press.
			if (GetBusyStatus() == BusyStatus.Busy) { return; }
			if (Items == null || Items.Count <= 0) { return; }//Verify if the list of items is null or it's count is 0 to end the method

			// With no selected item, HasError shows the error text and the popup stays open.
			if (Items.Any(i => i.IsSelected))
			{
				OpenWithClass itemSelected = Items.FirstOrDefault(i => i.IsSelected);
				if (itemSelected != null)
				{
					// The order matters: this popup closes first, then the loading dialog appears,
					// and a 150 ms delay comes before the chosen lookup starts.
					await PopupNavigation.Instance.PopAsync(true);
					UserDialogs.Instance.ShowLoading(AppResources.Loading);
					await Task.Delay(150);
					switch (itemSelected.Name)
					{
						case "SCM":
							await GoToSCM_ConnectorInfo();
							break;
						case "PCM":
							// PCM options 0, 1 and 2 open article, module and component info. Any
							// other option does nothing further.
							if (itemSelected.Option == 0) { await GoToPCM_ArticleInfo(); }
							if (itemSelected.Option == 1) { await GoToPCM_ModuleInfo(); }
							if (itemSelected.Option == 2) { await GoToPCM_ComponentInfo(); }
							break;
						case "ECOS":
							await GoToECOS_PCM_Article();
							break;
					}
				}
			}
			else
			{
				//Active error text below combo
				HasError = true;
			}
		}

		/// <summary>
		/// Fetches the family, gender and color translations and searches connectors by the
		/// reference. The first connector found is translated in place and flagged. It navigates
		/// only if every step succeeded.
		/// </summary>
		private async Task GoToSCM_ConnectorInfo()
		{
			bool connectorReady = false;
			Connector connectorToSerialize = new Connector();
			try
			{
				//Get traslation of the diferents parameters
				ConnectorFamilies FamiliesTraslated = await api.GetTranslatedConnectorFamilies();
				EnumeratedResponse GendersTranslated = await api.GetEnumerated(94);
				EnumeratedResponse ColorsTranslated = await api.GetEnumerated(95);

				ConnectorsInfo response = await api.GetSearchOfConnectors(Data["Reference"], null, null, null, null, null, null, null);
				// All four responses must be present and the search must return at least one
				// connector, otherwise connectorReady stays false.
				if (FamiliesTraslated != null && GendersTranslated != null && ColorsTranslated != null && response != null && response.Connectors != null && response.Connectors.Count > 0)
				{
					// The language starts from the current UI culture rather than the value passed
					// to the constructor.
					TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
					// The language is checked against the first family only; another family
					// lacking it is left untranslated below.
					if (!FamiliesTraslated.Families[0].NameI18N.ContainsKey(TwoLetterISO)) { TwoLetterISO = "en"; }

					var connector = response.Connectors[0];
					//Buscar la traducción de la familia y subfamilia del conector
					if (connector.Family != null)
					{
						FamilyTranslated family = FamiliesTraslated.Families.FirstOrDefault(f => f.Id == connector.Family.Id);
						if (family != null)
						{
							if (family.NameI18N.TryGetValue(TwoLetterISO, out string familyName)) { connector.Family.Name = familyName; }
							if (connector.SubFamily != null && family.Subfamilies != null)//Verify if the subfamily exists on Connector and in the traslated family list
							{
								Subfamily subfamily = family.Subfamilies.FirstOrDefault(sf => sf.Id == connector.SubFamily.Id);
								if (subfamily != null)
								{
									if (subfamily.NameI18N.TryGetValue(TwoLetterISO, out string subfamilyName)) { connector.SubFamily.Name = subfamilyName; }
								}
							}
						}
					}

					//Buscar la traducción del genero y color del conector
					if (connector.Gender != null)
					{
						// Only the first enumerated list is searched. A gender with Id 1 gets the
						// male image, and every other id gets the female image.
						var gender = GendersTranslated.Enumerated[0].Values.Where(g => g.Id == connector.Gender.Id).FirstOrDefault();
						if (gender != null)
						{
							connector.GenderProperties = new EnumeratedItem
							{
								Id = gender.Id,
								Namel18N = gender.NameI18N.TryGetValue(TwoLetterISO, out string genderName) ? genderName : connector.Gender.Name,
								ImagePath = gender.Id == 1 ? "ic_connMale.png" : "ic_connFemale.png"
							};
						}
					}
					else
					{
						// A connector with no gender still gets an empty GenderProperties object,
						// so the serialized connector always includes it.
						connector.GenderProperties = new EnumeratedItem
						{
							Id = 0,
							Namel18N = "",
							ImagePath = ""
						};
					}

					if (connector.Color != null)
					{
						var color = ColorsTranslated.Enumerated[0].Values.Where(c => c.Id == connector.Color.Id).FirstOrDefault();
						if (color != null)
						{
							if (color.NameI18N.TryGetValue(TwoLetterISO, out string colorName)) { connector.Color.Name = colorName; }
							connector.Color.Id = color.Id;
						}

						if (connector.Color.Id == 17 || connector.Color.Id == 12)//id:17 is Transparent, ID:12 is Multicolor
						{
							connector.Color.HtmlColor = connector.Color.Id == 17 ? "ic_color_multicolor.png" : "ic_color_transparent.png";
							connector.Color.IsTransparentOrMulticolor = true;
							connector.Color.HaveColor = false;
						}
						else
						{
							// Every other color id is treated as a real color.
							connector.Color.IsTransparentOrMulticolor = false;
							connector.Color.HaveColor = true;
						}
					}

					if (connector.Status.Id == 59)//If the connector is canceled
					{
						connector.IsCanceled = true;
					}

					connectorToSerialize = connector;
					connectorReady = true;
				}
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());

				PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
				await PopupNavigation.Instance.PushAsync(popup);
			}
			finally
			{
				// Navigation runs in finally but only when the try block completed. After an
				// exception the flag is still false, so only the loading dialog is hidden. On
				// success the loading dialog is not hidden here.
				if (connectorReady)
				{
					// The connector goes into the route query as JSON after
					// ReplaceSpecialCharactersToSerialize has processed it.
					string jsonSerialize = JsonConvert.SerializeObject(connectorToSerialize);
					jsonSerialize = ReplaceSpecialCharactersToSerialize(jsonSerialize);
					await Shell.Current.GoToAsync($"DrawerManager?ConnectorString=" + jsonSerialize);
				}
				else
				{
					UserDialogs.Instance.HideLoading();
				}
			}
		}

		private async Task GoToPCM_ArticleInfo()
		{
			string priceToSendJSON = null;
			try
			{
				// Prices use the stored plant and currency preferences, defaulting to "EAES" and
				// "EUR" when none are saved.
				ArticlePriceResponse response = await api.GetArticlePrices(Data["Reference"],//reference
															  Preferences.Get("PreferedPlant_PCM", "EAES"),//idBasePlant
															  Preferences.Get("PrefCurrency", "EUR"));//idCurrency);
				if (response != null && response.SalePrices != null && response.SalePrices.Count > 0)
				{
					// Only the first sale price is sent on.
					SalePrice articleCosts = response.SalePrices[0];

					priceToSendJSON = JsonConvert.SerializeObject(articleCosts);
					priceToSendJSON = ReplaceSpecialCharactersToSerialize(priceToSendJSON);
				}
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());

				PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
				await PopupNavigation.Instance.PushAsync(popup);
			}
			finally
			{
				// A null JSON string means either no price was found or an exception occurred. In
				// both cases no navigation happens.
				if (!string.IsNullOrEmpty(priceToSendJSON))
				{
					// The reference is added as a second query parameter next to the serialized
					// price.
					await Shell.Current.GoToAsync($"PCMDrawerManager?SalePriceArticleString=" + priceToSendJSON + "&" + $"Reference=" + Data["Reference"]);
				}
				else
				{
					UserDialogs.Instance.HideLoading();
				}
			}
		}

		/// <summary>
		/// Finds the module whose Id equals the integer parsed from "TypeId". It fills in the
		/// translated name, description and template name, plus the BPL price if there is one, then
		/// navigates with the module as JSON.
		/// </summary>
		private async Task GoToPCM_ModuleInfo()
		{
			ModuleClass PretendedModule = null;
			try
			{
				ModulesListResponse ModulesListResponse = await api.GetModulesList(Data["TemplateId"]);
				ModulesTemplatesResponse ModulesTemplatesResponse = await api.GetModulesTemplates();
				ModulesPricesResponse ModulesPricesResponse = await api.GetModulesPrices(Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
				if (ModulesListResponse != null && ModulesTemplatesResponse != null && ModulesPricesResponse != null)
				{
					//Extraer traducción del Módulo
					PretendedModule = ModulesListResponse.Modules.FirstOrDefault(m => m.Id == int.Parse(Data["TypeId"]));
					// TwoLetterISO here is whatever the constructor or an earlier lookup set; it
					// is replaced by "en" when the module's name lacks it.
					if (!PretendedModule.NameI18N.ContainsKey(TwoLetterISO)) { TwoLetterISO = "en"; }
					// The description and template names are read with the same language key, so a
					// dictionary without that key throws, and the catch block handles it.
					PretendedModule.NameTranslated = PretendedModule.NameI18N[TwoLetterISO];
					PretendedModule.DescriptionTranslated = PretendedModule.DescriptionI18N[TwoLetterISO];

					//Extraer plantilla del módulo
					TemplateInfo templateInfo = ModulesTemplatesResponse.Templates.FirstOrDefault(t => t.IdTemplate == PretendedModule.Template.Id);
					if (templateInfo != null) { PretendedModule.TemplateTranslated = templateInfo.NameI18N[TwoLetterISO]; }

					//BPL Precio del módulo
					var moduleSalePrice = ModulesPricesResponse.SalePrices.FirstOrDefault(x => x.Module.Reference.Equals(PretendedModule.Code));
					if (moduleSalePrice != null && moduleSalePrice.Prices.Count > 0)
					{
						Price priceToConvert = moduleSalePrice.Prices.FirstOrDefault(p => p.PriceList.Type.Equals("BPL"));
						if (priceToConvert != null)
						{
							// The amount is formatted by ConvertIsDecimalOrNot and the currency
							// symbol is appended. Without a BPL price, PriceToDisplay is left
							// unchanged.
							PretendedModule.PriceToDisplay = ConvertIsDecimalOrNot(priceToConvert.Amount) + priceToConvert.Currency.Symbol;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Clearing the module here stops finally from navigating with a partly filled
				// object.
				PretendedModule = null;
				UserDialogs.Instance.HideLoading();
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());

				PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
				await PopupNavigation.Instance.PushAsync(popup);
			}
			finally
			{
				if (PretendedModule != null)
				{
					string jsonSerialize = JsonConvert.SerializeObject(PretendedModule);
					jsonSerialize = ReplaceSpecialCharactersToSerialize(jsonSerialize);
					await Shell.Current.GoToAsync($"ModulesDrawerManager?ModuleString=" + jsonSerialize);
				}
				else
				{
					UserDialogs.Instance.HideLoading();
				}
			}
		}

		/// <summary>
		/// Looks up detections by the reference and loads all detection prices. It then translates
		/// the first detection and navigates with it as indented JSON.
		/// </summary>
		private async Task GoToPCM_ComponentInfo()
		{
			DetectionClass PretendedComponent = null;
			try
			{
				DetectionsPricesResponse DetectionPriceResponse = null;
				DetectionsResponse DetectionResponse = await api.GetDetectionsList(null, Data["Reference"]);
				DetectionPriceResponse = await api.GetDetectionsPrices(Preferences.Get("PreferedPlant_PCM", "EAES"), Preferences.Get("PrefCurrency", "EUR"));
				if (DetectionResponse != null && DetectionResponse.Detections.Count > 0 && DetectionPriceResponse != null && DetectionPriceResponse.SalePrices.Count > 0)
				{
					TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;
					if (!DetectionResponse.Detections[0].NameI18N.ContainsKey(TwoLetterISO)) { TwoLetterISO = "en"; }

					// The component is assigned even when it has no Group, so such a detection is
					// still sent, only without translations or price.
					PretendedComponent = DetectionResponse.Detections[0];
					if (PretendedComponent.Group != null)
					{
						PretendedComponent.NameTranslated = PretendedComponent.NameI18N[TwoLetterISO];
						PretendedComponent.GroupTranslated = PretendedComponent.Group.NameI18N[TwoLetterISO];
						PretendedComponent.DescriptionTranslated = PretendedComponent.DescriptionI18N[TwoLetterISO];

						//Get detection's price
						DetectionSalePrice SalePrices = DetectionPriceResponse.SalePrices.FirstOrDefault(d => d.Detection.Id == PretendedComponent.Id);
						// With no matching price entry the price shows "-". Otherwise the first
						// price's amount and currency symbol are used.
						PretendedComponent.Price = SalePrices == null ? "-" : ConvertIsDecimalOrNot(SalePrices.Prices[0].Amount) + SalePrices.Prices[0].Currency.Symbol;
					}
				}
			}
			catch (Exception ex)
			{
				PretendedComponent = null;
				UserDialogs.Instance.HideLoading();
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await SendDataToAppCenter());

				PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
				await PopupNavigation.Instance.PushAsync(popup);
			}
			finally
			{
				if (PretendedComponent != null)
				{
					string jsonSerialize = JsonConvert.SerializeObject(PretendedComponent, Formatting.Indented);
					jsonSerialize = ReplaceSpecialCharactersToSerialize(jsonSerialize);
					await Shell.Current.GoToAsync($"ComponentDrawerManager?ComponentString=" + jsonSerialize);
				}
				else
				{
					UserDialogs.Instance.HideLoading();
				}
			}
		}

		/// <summary>
		/// Opens the article page in the system browser and hides the loading dialog after 100 ms.
		/// Here it is hidden whatever the outcome.
		/// </summary>
		private async Task GoToECOS_PCM_Article()
		{
			string url = ECOS_url + "?ref=" + Data["Reference"];
			await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
			await Task.Delay(100);
			UserDialogs.Instance.HideLoading();
		}
		#endregion

		#region Commands
		/// <summary>
		/// The command is created on first access and reused after that.
		/// </summary>
		public ICommand OpenButtonPressed => openButtonPressed ??= new Command(PerformOpenButtonPressed);
		#endregion

		#region Getters and Setters
		private bool _hasError;
		/// <summary>
		/// Set by the open button when nothing is selected and cleared when an item is pressed.
		/// </summary>
		public bool HasError { get => _hasError; set => SetProperty(ref _hasError, value); }
		#endregion
	}
}
