/*
 * Drives a module detail screen opened through Shell navigation with Plant and SerialNumber query
 * values. On first appearance it fetches the module and a material enumeration, fills four
 * quality-document slots and derives display text, images and dates on the first returned module.
 * It then builds the info, drawing, tracking and documentation views, each given this view model.
 * State is shared through fields: FetchModuleResponse and AuthorizedModulesList stop refetching,
 * Module.Drawing.Parts feeds the category filter, and the SCM/PCM flags read from stored
 * authorized modules decide which open-with choices the tap handlers offer. Tab flags restyle
 * their headers inside their own setters.
 */
using Acr.UserDialogs;
using GEOS.Models;
using GEOS.Models.TSM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using GEOS.Views.TSM;
using GEOS.Views.TSM.QRModule.TabsContent;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;

namespace GEOS.ViewModels.TSM.QRModule
{
    [QueryProperty("Plant", "Plant")]
    [QueryProperty("SerialNumber", "SerialNumber")]
    public partial class ModuleTSM_DrawerViewModel : BaseViewModel
    {
        #region --Attributes--

        /// <summary>
        /// One APIServices instance serves every request in this view model and is also the base
        /// for all image and document URLs, through GetURLString.
        /// </summary>
        APIServices api;

        /// <summary>
        /// Null until FetchModules succeeds. OnAppearing checks it for null so the module is
        /// fetched only once per view model instance, not on every return to the page.
        /// </summary>
        FetchModuleResponse FetchModuleResponse;

        /// <summary>
        /// Stays null when the document request fails. LoadQualityDocuments then leaves all four
        /// slots marked as not yet available.
        /// </summary>
        QualityDocumentsResponse QualityDocumentsResponse;

        /// <summary>
        /// Read from secure storage on first appearance. The SCM and PCM lookups in the tap
        /// handlers search this list.
        /// </summary>
        List<AuthorizedModule> AuthorizedModulesList;

        /// <summary>
        /// Enumeration requested together with the module. FetchModule builds nothing unless it is
        /// non-null, and only the Values of its first group are used, to translate component
        /// materials.
        /// </summary>
        EnumeratedResponse MaterialTypes;

        /// <summary>
        /// Backing fields for the SCM and PCM flags. The matching decoration fields are written
        /// only by the flag setters, which underline the legend while a flag is true.
        /// </summary>
        bool _scmIsAvailable;

        TextDecorations _scmTextDecoration;

        bool _pcmIsAvailable;

        TextDecorations _pcmTextDecoration;

        string _plant;

        string _serialNumber;

        /// <summary>
        /// Views shown inside the tabs. They are recreated by LoadQualityDocuments and
        /// LoadingModuleInfo after the data they display is final.
        /// </summary>
        ContentView _infoPage;

        ContentView _drawingPage;

        ContentView _trackingPage;

        ContentView _documentationPage;

        /// <summary>
        /// Assigned in LoadingModuleInfo's finally block after derivation, whether or not
        /// derivation succeeded. Views and filter code read Drawing, Template and Type through it.
        /// </summary>
        TSModule _module;

        /// <summary>
        /// Parts currently listed. It holds either a new collection over all of
        /// Module.Drawing.Parts or the subset matching the active category filters; the filter
        /// handlers sometimes clear and refill it and sometimes replace the instance.
        /// </summary>
        ObservableCollection<Drawing_Part> _drawingParts_toDisplay;

        /// <summary>
        /// Always the four fixed document slots built in LoadQualityDocuments, some filled with
        /// server files.
        /// </summary>
        ObservableCollection<QualityDocument> _documentsToDisplay;

        bool _pop_Category;

        /// <summary>
        /// Summary and production flags are kept mutually exclusive by their setters. Each also
        /// sets the header color and font fields that follow.
        /// </summary>
        bool _summaryTabIsVisible;

        bool _productionTabIsVisible;

        FontAttributes _summaryTextFont;

        FontAttributes _productionTextFont;

        Command summaryTabTapped;

        Command productionTabTapped;

        string _RFQDate;

        string _RFQCode;

        string _QuoteSentDate;

        string _POReceptionDate;

        string _POReceptionCode;

        string _ProductionStartDate;

        string _ProductionEndDate;

        /// <summary>
        /// Prefilled from the module drawing and editable by the user. PerformSearchPDFClicked
        /// validates this and the revision, and raises the error flags below when a value is
        /// missing or negative.
        /// </summary>
        int? _idDrawing;

        bool _idDrawingError;

        int? _revisionNumber;

        bool _revisionNumberError;

        Command searchPDFClicked;

        /// <summary>
        /// One entry per distinct translated category name found among the first occurrences of the
        /// drawing parts. IsChecked is toggled from the filter menu and read when the filter is
        /// applied.
        /// </summary>
        List<ItemToCheck> _categoriesList;

        Command applyCategoriesFilter;

        string _drawingPartsCount;

        string _drawingComponentsCount;

        /// <summary>
        /// One chip per checked category. It is rebuilt when the filter is applied and shrinks as
        /// chips are removed, and it decides which parts are shown.
        /// </summary>
        ObservableCollection<FilterBallon> _filtersList;

        Command componentsTabTapped;

        Command articlesTabTapped;

        /// <summary>
        /// Parts and components flags are switched together by PerformArticlesTabTapped and
        /// PerformComponentsTabTapped. Their setters restyle the two headers.
        /// </summary>
        bool _articlesTabVisible;

        bool _componentsTabVisible;

        FontAttributes _articlesTabFont;

        FontAttributes _componentsTabFont;

        /// <summary>
        /// Header colors. Whichever tab is active gets a BlueCompany background with white text; an
        /// inactive tab is white with BlueCompany text.
        /// </summary>
        Color _summaryTabColor;

        Color _productionTabColor;

        Color _summaryTextColor;

        Color _productionTextColor;

        Color _articlesTabColor;

        Color _componentsTabColor;

        Color _articlesTextTabColor;

        Color _componentsTextTabColor;

        #endregion

        #region --Get/Set--

        // to receive from Shell Appshell
        public string Plant
        {
            get { return _plant; }
            set
            {
                SetProperty(ref _plant, value);
            }
        }

        // to receive from Shell Appshell
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                SetProperty(ref _serialNumber, value);
            }
        }

        #endregion

        #region --Commands--

        /// <summary>
        /// The commands below are created once in the constructor. The tab, search and filter
        /// commands are instead created lazily by their ICommand getters.
        /// </summary>
        public Command<QualityDocument> DownloadDocumentTapped { get; }

        public Command<FilterBallon> RemoveFromFilter { get; }

        public Command<string> CopyString { get; }

        public Command<string> ArticleReferenceTapped { get; }

        public Command<TSM_Component> ComponentTapped { get; }

        public Command<string> ConnectorReferenceTapped { get; }

        public Command ProductTypeTapped { get; }

        #endregion

        public ModuleTSM_DrawerViewModel()
        {
            // Must be assigned before any tab flag is set, because the SummaryTabIsVisible and
            // ProductionTabIsVisible setters paint their headers with BlueCompany.
            BlueCompany = Color.FromHex("#00509F");

            api = new APIServices();

            // Selecting the summary tab here also sets ProductionTabIsVisible to false through the
            // setter, so both headers start with consistent styles.
            SummaryTabIsVisible = true;

            // commands

            DownloadDocumentTapped = new Command<QualityDocument>(PerformDownloadDocument);

            // Both collections must exist before any filter handler runs, since those handlers
            // call Clear, Any and Remove on them without null checks.
            CategoriesList = new List<ItemToCheck>();

            FiltersList = new ObservableCollection<FilterBallon>();

            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);

            CopyString = new Command<string>(PerformCopyString);

            ArticleReferenceTapped = new Command<string>(PerformArticleReferenceTapped);

            ConnectorReferenceTapped = new Command<string>(PerformConnectorReferenceTapped);

            ComponentTapped = new Command<TSM_Component>(PerformComponentTapped);

            ProductTypeTapped = new Command(PerformProductTypeTapped);
        }

        #region --Functions--

        // this function is executed after OnAppearing()
        public async Task OnAppearing()
        {
            // Impersonation is read from Preferences on every appearance, so a change made while
            // the page was hidden is shown when it comes back.
            IsImpersonate = Preferences.Get("IsImpersonate", false);

            if (IsImpersonate)
            {
                // Label shown while impersonating: the localized prefix, a space, then the stored
                // user name, or nothing after the space when none is stored.
                ImpersonateUser = AppResources.IdentifiedAs + " " + Preferences.Get("ImpersonateUser", "");
            }

            // fetching data (Scan SN)
            if (FetchModuleResponse == null)
            {
                // Skipped once a response is stored. After a failed fetch the field stays null and
                // FetchModule has already navigated back.
                await FetchModule();
            }

            // deserializing authorized modules (Summary Tab - SCM, PCM legends)
            if (AuthorizedModulesList == null)
            {
                // Runs after FetchModule, so SCMIsAvailable and PCMIsAvailable are still false
                // while module data is derived. They matter only later, when tap handlers read
                // them.
                await DeserializeAuthorizedModules();
            }
        }

        // fetching module data
        async Task FetchModule()
        {
            // Both query values are needed. If either is missing, the method returns without
            // fetching, alerting or navigating.
            if (!string.IsNullOrEmpty(Plant) && !string.IsNullOrEmpty(SerialNumber))
            {
                try
                {
                    Title = SerialNumber;

                    FetchModuleResponse = await api.FetchTSModules(Plant, SerialNumber);

                    // The material enumeration is requested even before the module count is known.
                    // An exception in either call leaves the other field as it was, and the
                    // finally block decides what happens.
                    MaterialTypes = await this.api.GetEnumerated(125);
                }
                catch (Exception ex)
                {
                    // The error is reported together with the data returned by
                    // SendDataToAppCenter, then a no-connection popup is pushed. Going back is
                    // left to the finally block, which finds a response missing.
                    Crashes.TrackError(ex, await SendDataToAppCenter());

                    var popup = new PopUpNoConnection(null, null, ex);

                    await PopupNavigation.Instance.PushAsync(popup);
                }
                finally
                {
                    // Both responses are required. When the server returns several modules, only
                    // the first is used for everything below.
                    if (FetchModuleResponse != null && MaterialTypes != null)
                    {
                        // Documents are loaded before module info, so the loading dialog, which is
                        // hidden at the end of LoadingModuleInfo, stays up until both are done.
                        if (FetchModuleResponse.Modules.Count > 0)
                        {
                            //Checking if the user language is different from English and Spanish
                            TwoLetterISO = LocalizationResourceManager.Current.CurrentCulture.TwoLetterISOLanguageName;

                            // The UI language is kept only if the first module's template has a
                            // name in it; otherwise English is used. All later NameI18N lookups
                            // use this key without their own check, so a dictionary lacking it
                            // stops derivation in LoadingModuleInfo's catch block.
                            if (!FetchModuleResponse.Modules[0].Template.NameI18N.ContainsKey(TwoLetterISO))
                            {
                                TwoLetterISO = "en";
                            }

                            // quality documents
                            await LoadQualityDocuments(FetchModuleResponse.Modules[0]);

                            // info, drawing & trackin pages
                            await LoadingModuleInfo(FetchModuleResponse.Modules[0]);
                        }
                        else
                        {
                            // Empty module list: after the short delay the loading dialog is
                            // hidden, an alert says the serial number was not found, and Shell
                            // goes back to the previous page.
                            await Task.Delay(500);

                            UserDialogs.Instance.HideLoading();

                            //Display alert and go back
                            await Application.Current.MainPage.DisplayAlert("", AppResources.SerialNumberNotFound, AppResources.Ok);

                            await Shell.Current.GoToAsync("..");
                        }
                    }
                    else
                    {
                        // One of the two responses is missing, meaning the catch block already
                        // showed the no-connection popup, so the page returns without a further
                        // alert.
                        await Task.Delay(500);

                        UserDialogs.Instance.HideLoading();

                        await Shell.Current.GoToAsync("..");
                    }
                }
            }
        }

        // loading quality documents and creating content page
        async Task LoadQualityDocuments(TSModule module)
        {
            try
            {
                // Documents are looked up by the order year, the order code and the module serial
                // number.
                QualityDocumentsResponse = await api.GetQualityDocuments(module.Order.Year, module.Order.Code, module.SerialNumber);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());

                var popup = new PopUpNoConnection(null, null, ex);

                await PopupNavigation.Instance.PushAsync(popup);
            }
            finally
            {
                // The four slots always appear in this order and start as not available. The
                // finally block means the slots and DocumentationPage are built even when the
                // request threw.
                DocumentsToDisplay = new ObservableCollection<QualityDocument>()
                {
                    new QualityDocument()
                    {
                        Type = "Fixture Data Sheet",
                        DownloadImageVisible = false,
                        FileName_Size_ToDisplay = AppResources.NotYetAvailable,
                        ImageType ="ic_empty_black.png"
                    },

                    new QualityDocument()
                    {
                        Type = "Fixture Quality Certification",
                        DownloadImageVisible = false,
                        FileName_Size_ToDisplay = AppResources.NotYetAvailable,
                        ImageType ="ic_empty_black.png"
                    },

                    new QualityDocument()
                    {
                        Type = "Fixture Electrical Sketch",
                        DownloadImageVisible = false,
                        FileName_Size_ToDisplay = AppResources.NotYetAvailable,
                        ImageType ="ic_empty_black.png"
                    },

                    new QualityDocument()
                    {
                        Type = "Wintestem Fixture Specification",
                        DownloadImageVisible = false,
                        FileName_Size_ToDisplay = AppResources.NotYetAvailable,
                        ImageType ="ic_empty_black.png"
                    },
                };

                // A document is applied only when its Type equals one of the four slot types
                // exactly; other types are ignored. Two documents with the same Type write to the
                // same slot, so the later one wins.
                if (QualityDocumentsResponse != null && QualityDocumentsResponse.Documents.Count > 0)
                {
                    foreach (var doc in QualityDocumentsResponse.Documents)
                    {
                        if (!string.IsNullOrEmpty(doc.Type) && DocumentsToDisplay.Any(x => x.Type == doc.Type))
                        {
                            // Cannot be null here, because the Any check above found a slot with
                            // this Type.
                            var qualityTypeToModify = DocumentsToDisplay.FirstOrDefault(x => x.Type == doc.Type);

                            qualityTypeToModify.FileName = doc.FileName;
                            qualityTypeToModify.FilePath = doc.FilePath;
                            qualityTypeToModify.Size = doc.Size;
                            // Label is the file name followed by the size in parentheses, for
                            // example a FileName of report.pdf with Size 1.2 MB shows as
                            // report.pdf (1.2 MB).
                            qualityTypeToModify.FileName_Size_ToDisplay = doc.FileName + " (" + doc.Size + ")";
                            // Wintestem documents get the XML icon and are saved to storage when
                            // tapped; every other filled slot gets the PDF icon and opens in a
                            // viewer, as chosen in PerformDownloadDocument.
                            qualityTypeToModify.ImageType = doc.Type.StartsWith("Wintestem") ? "ic_xml.png" : "pdf_image.png";
                            qualityTypeToModify.DownloadImageVisible = true;
                        }
                    }
                }

                // Created after the slots are final. The view receives this view model.
                this.DocumentationPage = new DocumentationInfo(this);
            }
        }

        // assigning commands, colors, modules translated, etc. to fetched module
        async Task LoadingModuleInfo(TSModule module)
        {
            try
            {
                // Template and Type are required; a null in either ends derivation in the catch
                // block. Features and the connector's family, subfamily, color and gender are
                // optional and skipped when null.
                module.Template.NameTranslated = module.Template.NameI18N[this.TwoLetterISO];
                module.Type.NameTranslated = module.Type.NameI18N[this.TwoLetterISO];

                if (module.Features != null)
                {
                    foreach (Feature feature in module.Features)
                    {
                        feature.NameTranslated = feature.NameI18N[this.TwoLetterISO];
                    }
                }

                if (module.Connector != null)
                {
                    if (module.Connector.Family != null)
                    {
                        module.Connector.Family.NameTranslated = module.Connector.Family.NameI18N[this.TwoLetterISO];
                    }

                    if (module.Connector.Subfamily != null)
                    {
                        module.Connector.Subfamily.NameTranslated = module.Connector.Subfamily.NameI18N[this.TwoLetterISO];
                    }

                    if (module.Connector.Color != null)
                    {
                        module.Connector.Color.NameTranslated = module.Connector.Color.NameI18N[this.TwoLetterISO];
                    }

                    if (module.Connector.Gender != null)
                    {
                        module.Connector.Gender.NameTranslated = module.Connector.Gender.NameI18N[this.TwoLetterISO];
                        // Gender Id 1 selects ic_connMale.png; any other id selects
                        // ic_connFemale.png.
                        module.Connector.Gender.ImagePath = module.Connector.Gender.Id == 1 ? "ic_connMale.png" : "ic_connFemale.png";
                    }

                    // Sealed is shown as the localized Yes or No text.
                    if (module.Connector.Sealed)
                    {
                        module.Connector.SealedString = AppResources.Yes;
                    }
                    else
                    {
                        module.Connector.SealedString = AppResources.No;
                    }

                    if (module.Connector.Picture != null)
                    {
                        // The picture type, connector code and file name are joined with slashes
                        // and URL-encoded as one query value under the connector visual aids
                        // folder. The image is cached for one hour.
                        module.Connector.Picture.ImageSource = new UriImageSource { Uri = new Uri(api.GetURLString() + "Images.aspx?filepath=/Connector%20Visual%20Aids/Connectors/" + HttpUtility.UrlEncode(module.Connector.Picture.Type + "/" + module.Connector.TeltarexCode + "/" + module.Connector.Picture.FileName)), CacheValidity = TimeSpan.FromHours(1) };
                    }
                }

                if (module.Drawing != null)
                {
                    // Drawing id and revision prefill the PDF search fields. The revision is
                    // parsed from a string, so a non-numeric or missing revision throws, skipping
                    // the rest of derivation, though Module is still assigned in finally.
                    IdDrawing = module.Drawing.Id;
                    RevisionNumber = int.Parse(module.Drawing.Revision.Number);

                    // Duplicate parts are merged: a part with the same Reference and Category.Id
                    // as one already kept only adds 1 to the kept part's Quantity. Example: A
                    // (category 3, quantity 1), A (category 3, quantity 1), B (category 5) becomes
                    // A with quantity 2, then B. A duplicate's own Quantity is not added, only 1
                    // per repeat.
                    if (module.Drawing.Parts != null)
                    {
                        // save the first list (module.Drawing.Parts cannot be changed until we copy it into a new list)
                        var articles1 = new List<Drawing_Part>(module.Drawing.Parts);

                        // Parts is rebuilt in place from the copy, so the module itself ends up
                        // holding the merged list that the category filters read later.
                        module.Drawing.Parts.Clear(); // empty the original list

                        var articles2 = articles1; // second list used to iterate

                        // iterate the original list
                        foreach (var part in articles2)
                        {
                            // variable to check if the sparepart already exist (Reference && Category)
                            Drawing_Part drawing = module.Drawing.Parts.FirstOrDefault(p => p.Reference.Equals(part.Reference) && p.Category.Id == part.Category.Id); // new list of parts empty, so it must be null

                            // verifying if the sparepart already exists
                            if (drawing != null)
                            {
                                // increment the quantity and don't add the article.
                                drawing.Quantity++;
                            }
                            else
                            {
                                // translating the category of the article
                                string categoryTranslated = part.Category.NameI18N[this.TwoLetterISO];
                                // Only the first occurrence of each part is translated, gets an
                                // image and contributes its category. Categories are deduplicated
                                // by translated name, so two category ids that translate to the
                                // same text share one filter entry.
                                part.Category.NameTranslated = categoryTranslated;

                                // checking if the config to filter the categories is empty
                                if (!this.CategoriesList.Any(c => c.Name.Equals(categoryTranslated)))
                                {
                                    // create a new entry in the list of choices
                                    CategoriesList.Add(new ItemToCheck()
                                    {
                                        Name = categoryTranslated,
                                        IsChecked = false
                                    });
                                }

                                // Image path is Reference/Reference.jpg under the article visual
                                // aids folder, URL-encoded as one query value and cached for one
                                // hour. For example, reference X1 requests X1/X1.jpg.
                                part.ImageSource = new UriImageSource { Uri = new Uri(api.GetURLString() + "Images.aspx?Filepath=/Article%20Visual%20Aids/" + HttpUtility.UrlEncode(part.Reference + "/" + part.Reference + ".jpg")), CacheValidity = TimeSpan.FromHours(1) };

                                // add it to the list of articles and images.
                                module.Drawing.Parts.Add(part);
                            }

                        }


                        // A separate collection over the same part objects, so filters can clear
                        // the displayed list without touching Module.Drawing.Parts.
                        this.DrawingParts_toDisplay = new ObservableCollection<Drawing_Part>(module.Drawing.Parts);

                    }
                    else
                    {
                        // With no parts the list is empty rather than null, so the parts count in
                        // finally reads 0.
                        this.DrawingParts_toDisplay = new ObservableCollection<Drawing_Part>();
                    }

                    if (module.Drawing.Components != null && module.Drawing.Components.Count > 0)
                    {
                        foreach (var component in module.Drawing.Components)
                        {
                            // Dimensions are shown length x width x height, for example 10, 20 and
                            // 5 give "10 x 20 x 5". Size must be set on every component.
                            component.DimensionsToDisplay = string.Format("{0} x {1} x {2}", component.Size.Length, component.Size.Width, component.Size.Height);

                            // Underline marks components that have a spare part.
                            // PerformComponentTapped acts only on underlined components, which is
                            // what lets it read SparePart.Alias.
                            component.LinkToOpenWith = component.SparePart != null ? TextDecorations.Underline : TextDecorations.None;

                            // Material is translated through the first enumeration group only. A
                            // material id absent from that group leaves MaterialTranslated as
                            // received.
                            if (component.Material != null && this.MaterialTypes.Enumerated != null && this.MaterialTypes.Enumerated.Count > 0)
                            {
                                if (this.MaterialTypes.Enumerated[0].Values != null)
                                {
                                    var material = this.MaterialTypes.Enumerated[0].Values.FirstOrDefault(m => m.Id == component.Material.Id);

                                    if (material != null)
                                    {
                                        component.MaterialTranslated = material.NameI18N[this.TwoLetterISO];
                                    }
                                }
                            }
                        }
                    }

                    // setting the Parts page to be visible
                    this.PerformArticlesTabTapped();
                }

                // A non-empty OEM code loads its logo from the car OEM images folder, cached for
                // an hour; otherwise the logo is hidden.
                if (!string.IsNullOrEmpty(module.Order.OEM))
                {
                    module.Order.OEM_Image = new UriImageSource { Uri = new Uri(api.GetURLString() + $"Images.aspx?filepath=./Images/Caroems/{module.Order.OEM}.png"), CacheValidity = TimeSpan.FromHours(1) };
                    module.Order.OEM_Visible = true;
                }
                else
                {
                    module.Order.OEM_Visible = false;
                }

                // Tracking, shipping and order fields are filled only inside this block. When
                // Trackings is null, the RFQ, quote, PO and production properties keep their
                // current values.
                if (module.Trackings != null)
                {
                    // minDate and maxDate start from the first non-empty start and close dates in
                    // list order, or DateTime.MinValue when there are none. The loop below moves
                    // them to the earliest start and the latest close after the year 2000.
                    string firstStartDate = module.Trackings.Where(t => !string.IsNullOrEmpty(t.StartDate)).Select(t => t.StartDate).FirstOrDefault();
                    DateTime minDate = firstStartDate != null ? DateTime.ParseExact(firstStartDate, "yyyy-MM-dd HH:mm:ss", null) : DateTime.MinValue;

                    string firstCloseDate = module.Trackings.Where(t => !string.IsNullOrEmpty(t.CloseDate)).Select(t => t.CloseDate).FirstOrDefault();
                    DateTime maxDate = firstCloseDate != null ? DateTime.ParseExact(firstCloseDate, "yyyy-MM-dd HH:mm:ss", null) : DateTime.MinValue;

                    foreach (var t in module.Trackings)
                    {
                        // Success icon and color are set first and are replaced further down by
                        // the grey hourglass when the stage has no close date, so this order
                        // matters.
                        t.SuccessImage = t.Success ? "ic_tracking_true.png" : "ic_tracking_false.png";
                        t.BackGroundColor = t.Success ? Color.Green : Color.Red;

                        // translate stage name
                        t.Stage.NameTranslated = t.Stage.NameI18N[this.TwoLetterISO];

                        // LINKED AGENT TYPE
                        if (t.Operator.LinkedEmployee != null)
                        {
                            // Linked employees show DisplayName when present, otherwise FirstName
                            // and LastName joined by a space. Operators without a linked employee
                            // show FullName.
                            t.Operator.NameToDisplay = string.IsNullOrEmpty(t.Operator.LinkedEmployee.DisplayName) ? t.Operator.LinkedEmployee.FirstName + " " + t.Operator.LinkedEmployee.LastName : t.Operator.LinkedEmployee.DisplayName;

                            // Photo is looked up by employee code in the rounded employee images
                            // folder, with caching disabled.
                            t.Operator.PhotoToDisplay = new UriImageSource { Uri = new Uri(api.GetURLString() + "Images.aspx?filepath=/Images/Employees/Rounded/" + t.Operator.LinkedEmployee.Code + ".png"), CacheValidity = TimeSpan.FromHours(0.5), CachingEnabled = false };
                        }
                        else
                        {
                            t.Operator.NameToDisplay = t.Operator.FullName;
                        }

                        // OPEN DATE
                        if (!string.IsNullOrEmpty(t.OpenDate))
                        {
                            // Tracking dates must match yyyy-MM-dd HH:mm:ss exactly. Any other
                            // shape throws and ends derivation in the catch block.
                            var OpenDate = DateTime.ParseExact(t.OpenDate, "yyyy-MM-dd HH:mm:ss", null);

                            // Years 2000 and earlier count as no date and are not displayed.
                            if (OpenDate.Year > 2000)
                            {
                                t.OpenDateToDisplay = OpenDate.ToShortDateString() + " " + OpenDate.ToShortTimeString();
                            }
                            else
                            {
                                t.StartDateToDisplay = "";
                            }
                        }
                        else
                        {
                            t.StartDateToDisplay = "";
                        }

                        // START DATE
                        if (!string.IsNullOrEmpty(t.StartDate))
                        {
                            var StartDate = DateTime.ParseExact(t.StartDate, "yyyy-MM-dd HH:mm:ss", null);

                            if (StartDate.Year > 2000)
                            {
                                t.StartDateToDisplay = StartDate.ToShortDateString() + " " + StartDate.ToShortTimeString();

                                // An earlier start lowers minDate. A start also replaces minDate
                                // when minDate still holds MinValue or another pre-2000 date.
                                // Example: starts in March then February of one year: the initial
                                // lookup gives March, and the February stage lowers it here.
                                if (minDate > StartDate || minDate.Year < 2000)
                                {
                                    minDate = StartDate;
                                }
                            }
                            else
                            {
                                t.StartDateToDisplay = "";
                            }
                        }
                        else
                        {
                            t.StartDateToDisplay = "";
                        }

                        // CLOSING DATE
                        if (!string.IsNullOrEmpty(t.CloseDate))
                        {
                            var CloseDate = DateTime.ParseExact(t.CloseDate, "yyyy-MM-dd HH:mm:ss", null);

                            if (CloseDate.Year > 2000)
                            {
                                t.CloseDateToDisplay = CloseDate.ToShortDateString() + " " + CloseDate.ToShortTimeString();

                                // A later close raises maxDate. Pre-2000 close dates are neither
                                // shown nor counted.
                                if (maxDate < CloseDate)
                                {
                                    maxDate = CloseDate;
                                }
                            }
                            else
                            {
                                t.CloseDateToDisplay = "";
                            }
                        }
                        else
                        {
                            // A stage without a close date is treated as still open: grey
                            // hourglass whatever its Success value.
                            t.SuccessImage = "ic_hourglass_white.png";
                            t.BackGroundColor = Color.Gray;
                            t.CloseDateToDisplay = "";
                        }
                    }

                    // Shipping info
                    if (module.Shipping != null && module.Shipping.Address != null)
                    {
                        // Example: Zipcode 12345 and City Town give "12345, Town". Country must be
                        // set whenever an address exists.
                        module.Shipping.Address.ZipCode_City = module.Shipping.Address.Zipcode + ", " + module.Shipping.Address.City;

                        // Flag image name is built from the two-letter country code, for example
                        // Iso2 FR gives flag_FR.png.
                        module.Shipping.Address.Country.Flag = "flag_" + module.Shipping.Address.Country.Iso2 + ".png";

                        if (!string.IsNullOrEmpty(module.Shipping.Date))
                        {
                            // Shipping date uses the date-only pattern yyyy-MM-dd and is shown as
                            // a short date.
                            module.Shipping.DateToDisplay = DateTime.ParseExact(module.Shipping.Date, "yyyy-MM-dd", null).ToShortDateString();
                        }
                        else
                        {
                            module.Shipping.DateToDisplay = "";
                        }
                    }

                    // Order info
                    var RFQDate = DateTime.ParseExact(module.Order.RFQReception, "yyyy-MM-dd", null);
                    // RFQReception is parsed without an emptiness check, so it must be a
                    // yyyy-MM-dd value. A year of 2000 or earlier is shown as blank.
                    this.RFQDate = RFQDate.Year <= 2000 ? "" : RFQDate.ToShortDateString() ?? "";

                    this.RFQCode = string.IsNullOrEmpty(module.Order.Rfq) ? "" : module.Order.Rfq;

                    if (!string.IsNullOrEmpty(module.Order.QuoteSentDate))
                    {
                        this.QuoteSentDate = DateTime.ParseExact(module.Order.QuoteSentDate, "yyyy-MM-dd", null).ToShortDateString();
                    }
                    else
                    {
                        this.QuoteSentDate = "";
                    }

                    // Order.PO must contain at least one entry. Only the first PO supplies the
                    // reception date and code.
                    if (!string.IsNullOrEmpty(module.Order.PO[0].Date))
                    {

                        this.POReceptionDate = DateTime.ParseExact(module.Order.PO[0].Date, "yyyy-MM-dd", null).ToShortDateString();
                    }
                    else
                    {
                        this.POReceptionDate = "";
                    }

                    this.POReceptionCode = module.Order.PO[0].Code;


                    // Production start and end come from the tracking scan above. Either shows
                    // blank when no date after the year 2000 was found.
                    this.ProductionStartDate = minDate.Year > 2000 ? minDate.ToShortDateString() : "";

                    this.ProductionEndDate = maxDate.Year > 2000 ? maxDate.ToShortDateString() : "";


                }

            }
            catch (Exception ex)
            {
                // Any failure above stops derivation at that point. Fields already set keep their
                // values, and the user sees a generic error alert.
                Crashes.TrackError(ex);

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
            finally
            {
                // Module is assigned even after a failure, so the views are still built over
                // whatever was derived.
                this.Module = module;

                if (this.Module.Drawing != null && this.DrawingParts_toDisplay != null)
                {
                    // Counts the displayed parts after merging. Example: three raw parts, two of
                    // them duplicates, show the Count label followed by ": 2".
                    this.DrawingPartsCount = string.Format("{0}: {1}", AppResources.Count, this.DrawingParts_toDisplay.Count());
                }
                else
                {
                    this.DrawingPartsCount = AppResources.Count + ": " + "0";
                }

                if (this.Module.Drawing != null && this.Module.Drawing.Components != null)
                {
                    this.DrawingComponentsCount = string.Format("{0}: {1}", AppResources.Count, this.Module.Drawing.Components.Count());
                }
                else
                {
                    this.DrawingComponentsCount = AppResources.Count + ": " + "0";
                }

                // The three views are recreated on every call and receive this view model.
                this.InfoPage = new MainInfo(this);

                this.DrawingPage = new DrawingInfo(this);

                this.TrackingPage = new TrackingsInfo(this);

                // Short pause before hiding the loading dialog, which stays up through both
                // loading methods.
                await Task.Delay(150);

                UserDialogs.Instance.HideLoading();
            }

        }

        // copy a value to clipboard
        async void PerformCopyString(string str)
        {
            // Copies only when GetBusyStatus is not 0; the other handlers apply the same gate by
            // returning early on 0.
            if (!this.GetBusyStatus().Equals(0))
            {
                await Clipboard.SetTextAsync(str);

                var toast = new ToastConfig(AppResources.Copied);

                // Two-second toast at the bottom confirming the copy.
                toast.BackgroundColor = System.Drawing.Color.FromArgb(255, 79, 159, 216);
                toast.MessageTextColor = System.Drawing.Color.White;
                toast.Position = ToastPosition.Bottom;
                toast.Duration = TimeSpan.FromSeconds(2);

                UserDialogs.Instance.Toast(toast);
            }
        }

        //  tapped on Summary tab
        void PerformSummaryTabTapped()
        {
            // A GetBusyStatus result of 0 makes the tap a no-op. Setting the flag to true also
            // clears ProductionTabIsVisible in its setter.
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            this.SummaryTabIsVisible = true;
        }

        //  tapped on Production tab
        void PerformProductionTabTapped()
        {
            // Same gate as the summary tab. The setter clears SummaryTabIsVisible.
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            this.ProductionTabIsVisible = true;
        }
        #endregion

        #region Documents tab

        // function to download quality document from tab
        void PerformDownloadDocument(QualityDocument document)
        {
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            // Wintestem files are downloaded to device storage after a confirm dialog and a
            // storage permission check. Every other document type is fetched and opened in the PDF
            // viewer after its own confirm dialog.
            if (document.Type.StartsWith("Wintestem"))
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = $"{AppResources.DownloadFile}: {document.FileName }?",
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            // Runs only after the user confirms. Declining does nothing.
                            await CheckPermissions(document);
                        }
                    }
                });
            }
            else
            {

                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = $"{AppResources.OpenConnDocument}: {document.FileName }?",
                    OkText = AppResources.Yes,
                    CancelText = AppResources.No,
                    OnAction = async (confirmed) =>
                    {
                        if (confirmed)
                        {
                            await OpenPDF(document);
                        }
                    }
                });
            }
        }

        public async Task CheckPermissions(QualityDocument document)
        {
            // When write permission is granted, the file is saved at once. Otherwise permission is
            // requested, and on a grant the method calls itself to re-check and save. A refused
            // request ends silently.
            var checkStatusResult = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            if (checkStatusResult.Equals(PermissionStatus.Granted))
            {
                await SaveAttachmentZip(document);
            }
            else
            {
                var requestStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                if (requestStatus.Equals(PermissionStatus.Granted))
                {
                    await CheckPermissions(document);
                }
            }
        }



        public async Task SaveAttachmentZip(QualityDocument document)
        {
            // The short delay after showing the loading dialog gives it a chance to render before
            // the request starts.
            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            await Task.Delay(50);

            HttpClient client = this.api.GetClient();

            string uri = api.GetURLString() + "Quality/Documents/File?FilePath=" + document.FilePath;

            // Adds an Accept header to the client returned by GetClient before the request.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);

                // Only a successful response with an application/xml content type is saved. A
                // successful response of another type shows nothing and just hides the loading
                // dialog.
                if (response.IsSuccessStatusCode && response.Content.Headers.ContentType.MediaType.Equals("application/xml"))
                {
                    var fileBytes = await response.Content.ReadAsByteArrayAsync();

                    // Bytes are handed to the platform IMediaService with the document file name,
                    // or an empty name when FileName is null.
                    DependencyService.Get<IMediaService>().SaveDocumentsFromByte(fileBytes, document.FileName ?? "");

                    await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.FileSuccessDownloaded, AppResources.Ok);
                }
                else if (!response.IsSuccessStatusCode)
                {
                    // Failed status codes are passed to ReturnErrorCause.
                    await api.ReturnErrorCause(response);
                }
            }
            catch (Exception ex)
            {
                var popup = new PopUpNoConnection(null, null, ex);

                await PopupNavigation.Instance.PushAsync(popup);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                // Runs on success, failure and exception alike, so the loading dialog always
                // closes.
                await Task.Delay(50);

                UserDialogs.Instance.HideLoading();
            }
        }

        // opening PDF file in Android or Desktop
        async Task OpenPDF(QualityDocument document)
        {
            try
            {
                // Shown inside the try, so the finally block hides it even when the request
                // throws.
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                var client = this.api.GetClient();

                var uri = this.api.GetURLString() + "Quality/Documents/File?FilePath=" + document.FilePath;

                // The file comes from the same endpoint as the XML download, keyed by FilePath.
                var stream = await client.GetStreamAsync(uri);

                if (stream.CanRead)
                {
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        // Copied into memory first because SaveAndView takes a stream to save
                        // before opening the file inside the app.
                        await stream.CopyToAsync(memoryStream);

                        await Plugin.XamarinFormsSaveOpenPDFPackage.CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(document.FileName, "application/pdf", memoryStream, Plugin.XamarinFormsSaveOpenPDFPackage.PDFOpenContext.InApp);
                    }
                }
                else
                {
                    // An unreadable stream gets a PDF download error alert instead of the viewer.
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.PDF_ErrorDownloading, AppResources.Ok);
                }

            }
            catch (Exception ex)
            {
                var popup = new PopUpNoConnection(null, null, ex);

                await PopupNavigation.Instance.PushAsync(popup);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        // execute the function to download the drawing
        async void PerformSearchPDFClicked()
        {
            // Same busy gate as the other handlers.
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            // Both fields are checked before returning, so both error flags can be raised
            // together. The null tests are needed because comparing a null int? with 0 is false.
            // Editing a field clears its flag through the setter.
            bool error = false;

            if (this.IdDrawing < 0 || this.IdDrawing == null)
            {
                this.IdDrawingError = true;

                error = true;
            }

            if (this.RevisionNumber < 0 || this.RevisionNumber == null)
            {
                this.RevisionNumberError = true;

                error = true;
            }

            if (error)
            {
                return;
            }

            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                // Drawing PDF is requested by id and revision. A null stream skips the viewer
                // without a message.
                var stream = await api.GetQualityDrawingsDocument(this.IdDrawing, this.RevisionNumber);

                if (stream != null)
                {
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        await stream.CopyToAsync(memoryStream);

                        // Saved as the drawing id with a .pdf extension, for example id 42 becomes
                        // 42.pdf.
                        await Plugin.XamarinFormsSaveOpenPDFPackage.CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView($"{this.IdDrawing}.pdf", "application/pdf", memoryStream, Plugin.XamarinFormsSaveOpenPDFPackage.PDFOpenContext.InApp);
                    }
                }
            }
            catch (Exception ex)
            {
                var popup = new PopUpNoConnection(null, null, ex);

                await PopupNavigation.Instance.PushAsync(popup);

                Crashes.TrackError(ex, await SendDataToAppCenter());
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        #endregion

        #region Drawings tab

        // called from Filter button; CategoriesList filter validation
        async void PerformApplyCategoriesFilter()
        {
            // Busy gate first. The try/finally makes sure the count, the popup flag and the
            // loading dialog are always updated.
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                await Task.Delay(300);

                // The displayed list and the chips are emptied first, then rebuilt from the
                // current check marks.
                this.DrawingParts_toDisplay.Clear();

                this.FiltersList.Clear();

                // With at least one category checked, one chip is made per checked category and
                // only parts whose translated category matches a chip are shown. Example: checking
                // one of three categories shows just that category's parts.
                if (this.CategoriesList.Any(c => c.IsChecked))
                {
                    foreach (var item in this.CategoriesList)
                    {
                        if (item.IsChecked)
                        {
                            this.FiltersList.Add(new FilterBallon()
                            {
                                ValueToDisplay = item.Name
                            });
                        }
                    }

                    // Filters always run over the merged Module.Drawing.Parts, so cleared parts
                    // can return when filters change.
                    foreach (var part in this.Module.Drawing.Parts)
                    {
                        if (this.FiltersList.Any(c => c.ValueToDisplay.Equals(part.Category.NameTranslated)))
                        {
                            this.DrawingParts_toDisplay.Add(part);
                        }
                    }
                }
                else
                {
                    // With nothing checked the full merged list is shown again as a new
                    // collection.
                    if (this.Module.Drawing != null && this.Module.Drawing.Parts != null)
                    {
                        this.DrawingParts_toDisplay = new ObservableCollection<Drawing_Part>(this.Module.Drawing.Parts);
                    }
                }
            }
            finally
            {
                // Count is recomputed from whatever is now displayed.
                this.DrawingPartsCount = string.Format("{0}: {1}", AppResources.Count, this.DrawingParts_toDisplay.Count());

                await Task.Delay(200);

                // Clears Pop_Category once the filter has been applied.
                this.Pop_Category = false;

                UserDialogs.Instance.HideLoading();
            }
        }

        // remove an item of FiltersList
        async void PerformRemoveFromFilter(FilterBallon filter)
        {
            // Busy gate first. The finally block runs even on the early return below.
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.Loading);

                await Task.Delay(300);

                this.FiltersList.Remove(filter);

                // Single expects exactly one category with the chip's name. CategoriesList never
                // gets two entries with the same name, and chips are only made from its names.
                var CategoryToUncheck = this.CategoriesList.Single(c => c.Name.Equals(filter.ValueToDisplay));

                // Unchecking keeps the filter menu in step with the chips.
                CategoryToUncheck.IsChecked = false;

                this.DrawingParts_toDisplay.Clear();

                // Removing the last chip restores the full list. The return still passes through
                // finally, which updates the count.
                if (this.FiltersList.Count == 0)
                {
                    this.DrawingParts_toDisplay = new ObservableCollection<Drawing_Part>(this.Module.Drawing.Parts);

                    return;
                }

                // Remaining chips are reapplied to the merged parts list, as in
                // PerformApplyCategoriesFilter.
                foreach (var part in this.Module.Drawing.Parts)
                {
                    if (this.FiltersList.Any(c => c.ValueToDisplay.Equals(part.Category.NameTranslated)))
                    {
                        this.DrawingParts_toDisplay.Add(part);
                    }
                }
            }
            finally
            {
                this.DrawingPartsCount = string.Format("{0}: {1}", AppResources.Count, this.DrawingParts_toDisplay.Count());

                await Task.Delay(200);

                UserDialogs.Instance.HideLoading();
            }
        }

        #endregion

        #region Drawing Info tab

        // opening IPC (article reference)
        async void PerformArticleReferenceTapped(string reference)
        {
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            try
            {
                // The ECOS choice is always offered for an article reference. The reference is
                // passed to the popup under the Reference key.
                var itemsOpenWith = new List<OpenWithClass>
                {
                    new OpenWithClass("ECOS", 0, "ecos.png", "#fff")
                };

                if (this.PCMIsAvailable)
                {
                    // PCMIsAvailable is set true by DeserializeAuthorizedModules only after it
                    // found a PCM entry, so in that flow this lookup finds one.
                    var moduleToModify = AuthorizedModulesList.FirstOrDefault(m => m.Acronym.Equals("PCM"));

                    // PCM entry is added with its acronym, icon and HtmlColor. Its numeric
                    // argument is 0 here, 2 for components and 1 for product types.
                    itemsOpenWith.Add(new OpenWithClass(moduleToModify.Acronym, 0, new UriImageSource { Uri = new Uri("https://api.geos.example/GEOS/Images.aspx?filepath=/Images/GeosModules/" + moduleToModify.Acronym + ".png"), CacheValidity = TimeSpan.FromMinutes(15) }, moduleToModify.HtmlColor));
                }

                var popup = new PopUpOpenWith(new Dictionary<string, string> { { "Reference", reference } }, itemsOpenWith, TwoLetterISO);

                await PopupNavigation.Instance.PushAsync(popup);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }

        // opening IPC (Components)
        async void PerformComponentTapped(TSM_Component component)
        {
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            // Only components marked with an underline, which LoadingModuleInfo gives only to
            // those with a spare part, open the popup. Others ignore the tap.
            if (component.LinkToOpenWith.Equals(TextDecorations.Underline))
            {
                try
                {
                    var itemsOpenWith = new List<OpenWithClass>
                    {
                        new OpenWithClass("ECOS", 0, "ecos.png", "#fff")
                    };

                    if (this.PCMIsAvailable)
                    {
                        var moduleToModify = AuthorizedModulesList.FirstOrDefault(m => m.Acronym.Equals("PCM"));

                        itemsOpenWith.Add(new OpenWithClass(moduleToModify.Acronym, 2, new UriImageSource { Uri = new Uri("https://api.geos.example/GEOS/Images.aspx?filepath=/Images/GeosModules/" + moduleToModify.Acronym + ".png"), CacheValidity = TimeSpan.FromMinutes(15) }, moduleToModify.HtmlColor));
                    }

                    // The spare part alias, not the component itself, is passed as the Reference.
                    var popup = new PopUpOpenWith(new Dictionary<string, string> { { "Reference", component.SparePart.Alias } }, itemsOpenWith, TwoLetterISO);

                    await PopupNavigation.Instance.PushAsync(popup);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, await SendDataToAppCenter());

                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
            }
        }

        // switch between Parts & Components
        void PerformArticlesTabTapped()
        {
            // Setting both flags restyles both headers through their setters. Unlike the other
            // handlers, there is no busy gate.
            this.ArticlesTabVisible = true;

            this.ComponentsTabVisible = false;
        }

        // switch between Parts & Components
        void PerformComponentsTabTapped()
        {
            this.ComponentsTabVisible = true;

            this.ArticlesTabVisible = false;
        }

        /// <summary>
        /// The setter also applies the header style. Active means bold white text on BlueCompany;
        /// inactive means normal BlueCompany text on white.
        /// </summary>
        public bool ArticlesTabVisible
        {
            get { return _articlesTabVisible; }
            set
            {
                SetProperty(ref _articlesTabVisible, value);
                if (value)
                {
                    this.ArticlesTabFont = FontAttributes.Bold;
                    this.ArticlesTextTabColor = Color.White;
                    this.ArticlesTabColor = this.BlueCompany;
                }
                else
                {
                    this.ArticlesTabFont = FontAttributes.None;
                    this.ArticlesTextTabColor = this.BlueCompany;
                    this.ArticlesTabColor = Color.White;
                }
            }
        }

        /// <summary>
        /// Same styling rule as ArticlesTabVisible. Nothing in the setter clears the other flag;
        /// the tap handlers set both.
        /// </summary>
        public bool ComponentsTabVisible
        {
            get { return _componentsTabVisible; }
            set
            {
                SetProperty(ref _componentsTabVisible, value);
                if (value)
                {
                    this.ComponentsTabFont = FontAttributes.Bold;
                    this.ComponentsTextTabColor = Color.White;
                    this.ComponentsTabColor = BlueCompany;
                }
                else
                {
                    this.ComponentsTabFont = FontAttributes.None;
                    this.ComponentsTextTabColor = BlueCompany;
                    this.ComponentsTabColor = Color.White;
                }
            }
        }
        #endregion

        #region Summary Order info tab

        // opening ECOS (Connector reference)
        async void PerformConnectorReferenceTapped(string reference)
        {
            // Busy gate first. Without SCM availability the tap does nothing.
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            try
            {
                if (this.SCMIsAvailable)
                {
                    var moduleToModify = AuthorizedModulesList.FirstOrDefault(m => m.Acronym.Equals("SCM"));

                    // SCM is the only choice offered for a connector reference.
                    var itemsOpenWith = new List<OpenWithClass>
                    {
                        new OpenWithClass(moduleToModify.Acronym, 0, new UriImageSource { Uri = new Uri("https://api.geos.example/GEOS/Images.aspx?filepath=/Images/GeosModules/" + moduleToModify.Acronym + ".png"), CacheValidity = TimeSpan.FromMinutes(15) }, moduleToModify.HtmlColor)
                    };

                    var popup = new PopUpOpenWith(new Dictionary<string, string> { { "Reference", reference } }, itemsOpenWith, TwoLetterISO);

                    await PopupNavigation.Instance.PushAsync(popup);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }

        // opening template and type (Product type)
        async void PerformProductTypeTapped()
        {
            if (this.GetBusyStatus().Equals(0))
            {
                return;
            }

            try
            {
                // Only with PCM available. The template id and type id of the loaded Module are
                // passed instead of a reference.
                if (this.PCMIsAvailable)
                {
                    var moduleToModify = AuthorizedModulesList.FirstOrDefault(m => m.Acronym.Equals("PCM"));

                    var itemsOpenWith = new List<OpenWithClass>
                    {
                        new OpenWithClass(moduleToModify.Acronym, 1, new UriImageSource { Uri = new Uri("https://api.geos.example/GEOS/Images.aspx?filepath=/Images/GeosModules/" + moduleToModify.Acronym + ".png"), CacheValidity = TimeSpan.FromMinutes(15) }, moduleToModify.HtmlColor)
                    };

                    var popup = new PopUpOpenWith(new Dictionary<string, string> { { "TemplateId", Module.Template.Id.ToString() }, { "TypeId", Module.Type.Id.ToString() } }, itemsOpenWith, TwoLetterISO);

                    await PopupNavigation.Instance.PushAsync(popup);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, await SendDataToAppCenter());

                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
            }
        }

        // deserializing authorized modules list
        private async Task DeserializeAuthorizedModules()
        {
            // The stored JSON is passed through ReplaceSpecialCharactersToDeserialize before being
            // deserialized into the authorized module list.
            var authorizedModulesJSON = await SecureStorage.GetAsync("UserAuthorizedModules");

            authorizedModulesJSON = ReplaceSpecialCharactersToDeserialize(authorizedModulesJSON);

            AuthorizedModulesList = JsonConvert.DeserializeObject<List<AuthorizedModule>>(authorizedModulesJSON);

            // Flags are only set to true here, never back to false. An empty list leaves both
            // flags as they were.
            if (AuthorizedModulesList.Count > 0)
            {
                if (AuthorizedModulesList.FirstOrDefault(m => m.Acronym.Equals("SCM")) != null)
                {
                    // legend for SCM link is visible
                    SCMIsAvailable = true;
                }

                if (AuthorizedModulesList.FirstOrDefault(m => m.Acronym.Equals("PCM")) != null)
                {
                    // legend for PCM link is visible
                    PCMIsAvailable = true;
                }
            }
        }

        /// <summary>
        /// The setter keeps SCMTextDecoration in step, underlined while SCM is available, so the
        /// legend shows it can be tapped.
        /// </summary>
        public bool SCMIsAvailable
        {
            get { return this._scmIsAvailable; }
            set
            {
                SetProperty(ref _scmIsAvailable, value);

                if (value)
                {
                    this.SCMTextDecoration = TextDecorations.Underline;
                }
                else
                {
                    this.SCMTextDecoration = TextDecorations.None;
                }
            }
        }

        public TextDecorations SCMTextDecoration
        {
            get { return this._scmTextDecoration; }
            set
            {
                SetProperty(ref _scmTextDecoration, value);
            }
        }

        /// <summary>
        /// Same pattern as SCMIsAvailable, for the PCM links.
        /// </summary>
        public bool PCMIsAvailable
        {
            get { return this._pcmIsAvailable; }
            set
            {
                SetProperty(ref _pcmIsAvailable, value);

                if (value)
                {
                    this.PCMTextDecoration = TextDecorations.Underline;
                }
                else
                {
                    this.PCMTextDecoration = TextDecorations.None;
                }
            }
        }

        public TextDecorations PCMTextDecoration
        {
            get { return this._pcmTextDecoration; }
            set
            {
                SetProperty(ref _pcmTextDecoration, value);
            }
        }

        public ContentView InfoPage
        {
            get { return this._infoPage; }
            set
            {
                SetProperty(ref _infoPage, value);
            }
        }

        public ContentView DrawingPage
        {
            get { return this._drawingPage; }
            set
            {
                SetProperty(ref _drawingPage, value);
            }
        }

        public ContentView TrackingPage
        {
            get { return this._trackingPage; }
            set
            {
                SetProperty(ref _trackingPage, value);
            }
        }

        public ContentView DocumentationPage
        {
            get { return this._documentationPage; }
            set
            {
                SetProperty(ref _documentationPage, value);
            }
        }

        /// <summary>
        /// Raised only once, at the end of LoadingModuleInfo.
        /// </summary>
        public TSModule Module
        {
            get { return this._module; }
            set
            {
                SetProperty(ref _module, value);
            }
        }

        /// <summary>
        /// The filter handlers both replace this collection and clear it in place. Views bound to
        /// it see either kind of change through SetProperty or the collection's own notifications.
        /// </summary>
        public ObservableCollection<Drawing_Part> DrawingParts_toDisplay
        {
            get { return this._drawingParts_toDisplay; }
            set
            {
                SetProperty(ref _drawingParts_toDisplay, value);
            }
        }

        public ObservableCollection<QualityDocument> DocumentsToDisplay
        {
            get { return this._documentsToDisplay; }
            set
            {
                SetProperty(ref _documentsToDisplay, value);
            }
        }

        // used to control header image Pop_Category when changing to categories filter menu
        public bool Pop_Category
        {
            get { return this._pop_Category; }
            set
            {
                SetProperty(ref _pop_Category, value);
            }
        }

        /// <summary>
        /// Mutual exclusion: true paints the summary header active and sets ProductionTabIsVisible
        /// false, whose setter paints that header inactive. Setting false only restyles this
        /// header, so no setter loop occurs.
        /// </summary>
        public bool SummaryTabIsVisible
        {
            get { return _summaryTabIsVisible; }
            set
            {
                SetProperty(ref _summaryTabIsVisible, value);

                if (value)
                {
                    this.SummaryTabColor = BlueCompany;
                    this.SummaryTextFont = FontAttributes.Bold;
                    this.SummaryTextColor = Color.White;

                    this.ProductionTabIsVisible = false;
                }
                else
                {
                    this.SummaryTabColor = Color.White;
                    this.SummaryTextFont = FontAttributes.None;
                    this.SummaryTextColor = BlueCompany;
                }
            }
        }

        /// <summary>
        /// Mirror of SummaryTabIsVisible: true clears the summary flag.
        /// </summary>
        public bool ProductionTabIsVisible
        {
            get { return _productionTabIsVisible; }
            set
            {
                SetProperty(ref _productionTabIsVisible, value);

                if (value)
                {
                    this.ProductionTabColor = BlueCompany;
                    this.ProductionTextFont = FontAttributes.Bold;
                    this.ProductionTextColor = Color.White;

                    this.SummaryTabIsVisible = false;
                }
                else
                {
                    this.ProductionTabColor = Color.White;
                    this.ProductionTextFont = FontAttributes.None;
                    this.ProductionTextColor = BlueCompany;
                }
            }
        }

        public Color SummaryTabColor
        {
            get { return this._summaryTabColor; }
            set
            {
                SetProperty(ref _summaryTabColor, value);
            }
        }

        public Color ProductionTabColor
        {
            get { return this._productionTabColor; }
            set
            {
                SetProperty(ref _productionTabColor, value);
            }
        }

        public Color SummaryTextColor
        {
            get { return this._summaryTextColor; }
            set
            {
                SetProperty(ref _summaryTextColor, value);
            }
        }

        public Color ProductionTextColor
        {
            get { return this._productionTextColor; }
            set
            {
                SetProperty(ref _productionTextColor, value);
            }
        }

        public FontAttributes SummaryTextFont
        {
            get { return this._summaryTextFont; }
            set
            {
                SetProperty(ref _summaryTextFont, value);
            }
        }
        public FontAttributes ProductionTextFont
        {
            get { return this._productionTextFont; }
            set
            {
                SetProperty(ref _productionTextFont, value);
            }
        }

        /// <summary>
        /// The command is created on first read and reused afterwards. The other ICommand getters
        /// below follow the same pattern.
        /// </summary>
        public ICommand SummaryTabTapped
        {
            get
            {
                if (summaryTabTapped == null)
                {
                    summaryTabTapped = new Command(PerformSummaryTabTapped);
                }
                return summaryTabTapped;
            }
        }

        public ICommand ProductionTabTapped
        {
            get
            {
                if (productionTabTapped == null)
                {
                    productionTabTapped = new Command(PerformProductionTabTapped);
                }
                return productionTabTapped;
            }
        }

        public string RFQDate
        {
            get { return this._RFQDate; }
            set
            {
                SetProperty(ref _RFQDate, value);
            }
        }

        public string RFQCode
        {
            get { return this._RFQCode; }
            set
            {
                SetProperty(ref _RFQCode, value);
            }
        }

        public string QuoteSentDate
        {
            get { return this._QuoteSentDate; }
            set
            {
                SetProperty(ref _QuoteSentDate, value);
            }
        }

        public string POReceptionDate
        {
            get { return this._POReceptionDate; }
            set
            {
                SetProperty(ref _POReceptionDate, value);
            }
        }

        public string POReceptionCode
        {
            get { return this._POReceptionCode; }
            set
            {
                SetProperty(ref _POReceptionCode, value);
            }
        }

        public string ProductionStartDate
        {
            get { return this._ProductionStartDate; }
            set
            {
                SetProperty(ref _ProductionStartDate, value);
            }
        }

        public string ProductionEndDate
        {
            get { return this._ProductionEndDate; }
            set
            {
                SetProperty(ref _ProductionEndDate, value);
            }
        }

        /// <summary>
        /// Any new value, including null, clears a pending IdDrawingError, so the error mark
        /// disappears as soon as the user edits the field.
        /// </summary>
        public int? IdDrawing
        {
            get { return this._idDrawing; }
            set
            {
                SetProperty(ref _idDrawing, value);

                if (this.IdDrawingError)
                {
                    this.IdDrawingError = false;
                }
            }
        }

        public bool IdDrawingError
        {
            get { return this._idDrawingError; }
            set
            {
                SetProperty(ref _idDrawingError, value);
            }
        }

        /// <summary>
        /// Same as IdDrawing: any edit clears RevisionNumberError.
        /// </summary>
        public int? RevisionNumber
        {
            get { return this._revisionNumber; }
            set
            {
                SetProperty(ref _revisionNumber, value);

                if (this.RevisionNumberError)
                {
                    this.RevisionNumberError = false;
                }
            }
        }

        public bool RevisionNumberError
        {
            get { return this._revisionNumberError; }
            set
            {
                SetProperty(ref _revisionNumberError, value);
            }
        }

        public ICommand SearchPDFClicked
        {
            get
            {
                if (searchPDFClicked == null)
                {
                    searchPDFClicked = new Command(PerformSearchPDFClicked);
                }
                return searchPDFClicked;
            }
        }

        /// <summary>
        /// Populated by LoadingModuleInfo. The filter handlers read and uncheck its entries
        /// directly, so replacing it drops the current check marks.
        /// </summary>
        public List<ItemToCheck> CategoriesList
        {
            get { return this._categoriesList; }
            set
            {
                SetProperty(ref _categoriesList, value);
            }
        }

        public ICommand ApplyCategoriesFilter
        {
            get
            {
                if (applyCategoriesFilter == null)
                {
                    applyCategoriesFilter = new Command(PerformApplyCategoriesFilter);
                }
                return applyCategoriesFilter;
            }
        }

        /// <summary>
        /// Text shaped like the Count label, a colon and a number. It is updated after loading and
        /// after each filter change.
        /// </summary>
        public string DrawingPartsCount
        {
            get { return this._drawingPartsCount; }
            set
            {
                SetProperty(ref _drawingPartsCount, value);
            }
        }

        /// <summary>
        /// Set once after loading, to the number of drawing components, or 0 when there is no
        /// drawing or component list.
        /// </summary>
        public string DrawingComponentsCount
        {
            get { return this._drawingComponentsCount; }
            set
            {
                SetProperty(ref _drawingComponentsCount, value);
            }
        }

        /// <summary>
        /// Chips bound to the filter bar. Removing one runs PerformRemoveFromFilter with that chip.
        /// </summary>
        public ObservableCollection<FilterBallon> FiltersList
        {
            get { return this._filtersList; }
            set
            {
                SetProperty(ref _filtersList, value);
            }
        }

        public ICommand ComponentsTabTapped
        {
            get
            {
                if (componentsTabTapped == null)
                {
                    componentsTabTapped = new Command(PerformComponentsTabTapped);
                }
                return componentsTabTapped;
            }
        }

        /// <summary>
        /// Unlike the summary and production commands, the handler behind this command has no busy
        /// gate.
        /// </summary>
        public ICommand ArticlesTabTapped
        {
            get
            {
                if (articlesTabTapped == null)
                {
                    articlesTabTapped = new Command(PerformArticlesTabTapped);
                }
                return articlesTabTapped;
            }
        }

        public FontAttributes ArticlesTabFont
        {
            get { return this._articlesTabFont; }
            set
            {
                SetProperty(ref _articlesTabFont, value);
            }
        }

        public FontAttributes ComponentsTabFont
        {
            get { return this._componentsTabFont; }
            set
            {
                SetProperty(ref _componentsTabFont, value);
            }
        }

        public Color ArticlesTabColor
        {
            get { return this._articlesTabColor; }
            set
            {
                SetProperty(ref _articlesTabColor, value);
            }
        }

        public Color ComponentsTabColor
        {
            get { return this._componentsTabColor; }
            set
            {
                SetProperty(ref _componentsTabColor, value);
            }
        }


        /// <summary>
        /// Text colors flip between white and BlueCompany, opposite to the matching background
        /// colors.
        /// </summary>
        public Color ArticlesTextTabColor
        {
            get { return this._articlesTextTabColor; }
            set
            {
                SetProperty(ref _articlesTextTabColor, value);
            }
        }

        public Color ComponentsTextTabColor
        {
            get { return this._componentsTextTabColor; }
            set
            {
                SetProperty(ref _componentsTextTabColor, value);
            }
        }
        #endregion
    }
}
