/*
 * Wraps the app's calls to its back-end REST API in one service class, with one async method per
 * endpoint, grouped into POST, PUT, DELETE and GET regions. Each method first refreshes the base
 * address through GetUrl. It then appends an endpoint path with a hand-built query string, sends
 * the request on a fresh client from GetClient, and deserializes the JSON envelope. The envelope's
 * success flag decides whether the typed result is returned or the server's error text is shown in
 * an alert. Non-success HTTP statuses go to ReturnErrorCause, which shows a popup or alert and
 * reports to App Center, after which the endpoint method returns null or false. Callers must
 * therefore check for null or false before using a result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using GEOS.Models;
using GEOS.Resources;
using GEOS.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Diacritics;
using static GEOS.Models.CCM.Connector;
using System.Globalization;
using GEOS.Models.TSM.Orders;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms.PlatformConfiguration;

namespace GEOS.Services
{
    /// <summary>
    /// Keeps no state besides URL. Every endpoint method rewrites URL before reading it, so
    /// instances can be created freely and the public methods need no particular call order.
    /// </summary>
    public class APIServices
    {
        /// <summary>
        /// Base address that every endpoint path is appended to by plain concatenation. It has to
        /// end with a slash for "Warehouse/Boxes/List" and similar paths to form a valid address;
        /// the built-in fallback does end with one.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Creates a new HttpClient for each request, with a JSON Accept header, a Connection:
        /// close header and a fixed Basic Authorization header. Because each caller gets its own
        /// instance, per-request changes such as the longer timeout in GetExportReport or the extra
        /// Accept entries in the upload methods stay local to that call.
        /// </summary>
        public HttpClient GetClient()
        {
            // The collection initializer on DefaultRequestHeaders attaches these three headers to
            // every request sent on this client, so no method has to add them itself.
            HttpClient client = new HttpClient()
            {
                DefaultRequestHeaders =
                {
                    { "Accept", "Application/json" },
                    { "Connection", "close" },
                    { "Authorization", "Basic <BASE64_API_CREDENTIALS>" } //API USER
                }
            };
            // Ownership of the client passes to the caller.
            return client;
        }
        /// <summary>
        /// Returns the freshly resolved base address, for code that needs the address itself rather
        /// than an endpoint call.
        /// </summary>
        public string GetURLString()
        {
            // GetUrl is not awaited, but URL is already assigned when it returns, because its try
            // block contains no await and so runs synchronously up to the assignment.
            GetUrl();
            return URL;
        }
        /// <summary>
        /// Resolves the base address from an environment variable and falls back to a built-in
        /// address when the variable is not set. Being async void, it cannot be awaited. Only the
        /// alert in the catch block runs asynchronously; in the normal path URL is set before
        /// control returns, which is what every endpoint method relies on when it reads URL on the
        /// next lines.
        /// </summary>
        public async void GetUrl()
        {
            try
            {
                // The ?? operator only replaces null, so a variable that is set to an empty string
                // is kept as is rather than replaced by the fallback.
                URL = Environment.GetEnvironmentVariable("GEOS_API_URL") ?? "https://api.geos-server.example/GEOS/API/";
            }
            catch (Exception ex)
            {
                // The error is recorded in App Center before the alert is awaited, so it is
                // tracked even if showing the alert fails.
                Crashes.TrackError(ex);
                await App.Current.MainPage.DisplayAlert("Error", "Error getting url, please contact support", "Ok");
            }
        }
        /// <summary>
        /// Turns a failed HTTP response into user feedback and telemetry. A 429 status shows a
        /// firewall popup. Any other status is parsed as the API's error envelope, shown in an
        /// alert and reported to App Center. Anything thrown along the way shows a generic
        /// try-again popup and is reported as well. Endpoint methods call it for non-success
        /// statuses and then return their own null or false, so it produces no result itself.
        /// </summary>
        public async Task ReturnErrorCause(HttpResponseMessage response)
        {
            // The view model is used only to gather application details that go with the App
            // Center error reports below.
            var baseVM = new BaseViewModel();
            try
            {
                // Status 429 (Too Many Requests) is checked first, and its body is never read. The
                // popup gets the firewall icon and no exception object.
                if (response.StatusCode == (System.Net.HttpStatusCode)429)
                {
                    var errorPopUp = new PopUpNoConnection(AppResources.APIBlocked_byFirewall, "ic_firewall.png", null);
                    await PopupNavigation.Instance.PushAsync(errorPopUp);
                }
                else
                {
                    // Assumes the error body uses the same envelope as successful calls. A body
                    // that is not valid JSON throws into the catch below, so the user sees the
                    // generic popup instead of the server text.
                    var cause = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                    // When the body deserializes to null or has no error object, nothing is shown
                    // or reported and the method simply ends.
                    if (cause != null && cause.error != null)
                    {
                        // The server's own info text is shown as is, under the localized Error
                        // title.
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, cause.error.info, AppResources.Ok);

                        // A synthetic exception carries the server message, so API-level failures
                        // appear in App Center next to real crashes even though nothing was
                        // thrown.
                        var exception = new Exception(cause.error.info);
                        // SendDataToAppCenter is awaited first, so the report carries the
                        // application details collected by the view model.
                        var applicationInfo = await baseVM.SendDataToAppCenter();
                        Crashes.TrackError(exception, applicationInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for any failure while reading, parsing or displaying, including a
                // failing alert. The popup receives the exception object, unlike the 429 popup,
                // which receives null.
                var errorPopUp = new PopUpNoConnection(AppResources.Error_TryAgainOrContactSupport,  "ic_firewall.png", ex);
                await PopupNavigation.Instance.PushAsync(errorPopUp);
                // The analytics event counts these failures separately from the crash report sent
                // on the next lines.
                Analytics.TrackEvent("Major Failure API");
                var applicationInfo = await baseVM.SendDataToAppCenter();
                Crashes.TrackError(ex, applicationInfo);
            }
        }

        #region POST Methods

        /// <summary>
        /// Uploads a photo for box idBox in warehouse. The image at path file is read, compressed
        /// by the platform compression service, and posted as multipart part File, with filename as
        /// its file name. Returns the envelope when the API reports success, and null otherwise. If
        /// no compression service is registered, it returns null without sending a request or
        /// showing anything.
        /// </summary>
        public async Task<GenericResponse> PostNewPhoto_WMS(string file, string filename, string warehouse, int idBox)
        {
            GetUrl();
            string action;
            // warehouse and idBox are concatenated without URL-encoding, so the caller must pass
            // text that is already valid inside a query string.
            action = "Warehouse/Boxes/Photo?Warehouse=" + warehouse + "&IdBox=" + idBox;

            string uriString = URL + action;

            HttpClient client = GetClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            byte[] data;
            // The whole file is read into memory before compression. A missing or unreadable path
            // throws here, and this method does not catch it.
            data = File.ReadAllBytes(file);

            // DependencyService returns the platform-specific implementation registered for
            // IImageCompressionService, or null when the running platform has none.
            var compressionService = DependencyService.Get<IImageCompressionService>();

            if (compressionService != null)
            {
                // CompressImage receives both the raw bytes and the original path.
                var compressedData = compressionService.CompressImage(data, file);
                // The using block disposes the form and its byte content once the response has
                // been handled, including on the early returns inside it.
                using (var form = new MultipartFormDataContent())
                {
                    // The part name File and the supplied filename are what the server sees as the
                    // upload's field and file name.
                    form.Add(new ByteArrayContent(compressedData, 0, compressedData.Length), "File", filename);
                    var response = await client.PostAsync(uriString, form);
                    if (response.IsSuccessStatusCode == true)
                    {
                        var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                        // A 2xx status is not enough on its own: the API can still report failure
                        // inside the body through success, in which case error.info is shown and
                        // null returned.
                        if (r.success == true)
                        {
                            return r;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                            return null;
                        }
                    }
                    else
                    {
                        // ReturnErrorCause handles the user message and telemetry for a non-2xx
                        // status; this method only adds the null result.
                        await ReturnErrorCause(response);
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a technical assistance report for plantOwner by posting body as JSON. Returns
        /// the envelope on success; otherwise it shows the API's message, or hands a failed status
        /// to ReturnErrorCause, and returns null. Most JSON POST methods below follow this same
        /// sequence and differ only in path, query and types.
        /// </summary>
        public async Task<GenericResponse> TSM_PostNewServicesReport(string plantOwner, Models.TSM.Reports.TSM_ReportModelToPost body)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Reports?Plant=" + plantOwner;

            string uriString = URL + action;
            // Newtonsoft serializes the model with default settings, so property names and null
            // members go out exactly as the model defines them.
            string json = JsonConvert.SerializeObject(body);

            HttpClient client = GetClient();
            // StringContent with the application/json media type sets the Content-Type header of
            // the request body, separately from the client's Accept header.
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                // The variable named error holds the whole response envelope; only its error
                // member carries failure details.
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Sends report id_tar for plantOwner, with body as JSON. Returns the envelope on success,
        /// and null after an alert or ReturnErrorCause otherwise.
        /// </summary>
        public async Task<GenericResponse> TSM_SendReport(string plantOwner, int id_tar, Models.TSM.Reports.TSM_BodyToSendReport body)
        {
            GetUrl();
            string action;
            // This endpoint takes the plant as PlantOwner, while TSM_PostNewServicesReport sends
            // it as Plant, so the parameter names are not interchangeable between endpoints.
            action = "TechnicalService/Orders/Reports/Send?PlantOwner=" + plantOwner + "&IdTechnicalAssistanceReport=" + id_tar;

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(body);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Marks the order given by partNumbers at site teltarexSite as validated. The body names
        /// username as validator and carries one fixed completion comment. Returns the envelope on
        /// success, and null otherwise.
        /// </summary>
        public async Task<GenericResponse> TSM_Validate(string teltarexSite, string partNumbers, string username)
        {
            GetUrl();
            string action;
            // partNumbers goes into the query exactly as passed, so if it holds several part
            // numbers the caller has to join them in the form the endpoint expects.
            action = "TechnicalService/Orders/Validate?Plant=" + teltarexSite + "&PartNumber=" + partNumbers;

            string uriString = URL + action;
            // The body is built inline rather than passed in. The comment text is a fixed English
            // sentence, sent on every validation whatever the app's display language.
            string json = JsonConvert.SerializeObject(new Models.TSM.BodyToValidate()
            {
                validator = username,
                comments = new System.Collections.Generic.List<Models.TSM.CommentBody_toValidate>() { new Models.TSM.CommentBody_toValidate() { body = "Project has been Completed" } }
            });

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    // For error code 540 the localized UnableToValidate_TSM text is shown with an
                    // empty title instead of the server's info. Every other code shows the server
                    // text under the Error title.
                    if(error.error.code == 540)
                    {
                        await Application.Current.MainPage.DisplayAlert("", AppResources.UnableToValidate_TSM, AppResources.Ok);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    }
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Posts a receipt image to the expenses OCR endpoint as multipart part Image, with lang
        /// passed in the query, and returns the parsed OCR response or null. Unlike the photo
        /// uploads, the image bytes are sent exactly as read from filePath, with no compression.
        /// </summary>
        public async Task<Models.HRM.OCRResponse> PostImageToOCR(string lang, string filename, string filePath)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses/Ocr?Lang=" + lang;

            string uriString = URL + action;
            HttpClient client = GetClient();

            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            byte[] data;
            // A missing file throws here, before any request is made.
            data = File.ReadAllBytes(filePath);

            using (var form = new MultipartFormDataContent())
            {
                form.Add(new ByteArrayContent(data, 0, data.Length), "Image", filename);
                var response = await client.PostAsync(uriString, form);
                if (response.IsSuccessStatusCode == true)
                {
                    // The result is an HRM OCR model rather than the generic envelope, but it is
                    // checked through the same success and error members.
                    var r = JsonConvert.DeserializeObject<Models.HRM.OCRResponse>(await response.Content.ReadAsStringAsync());
                    if (r.success == true)
                    {
                        return r;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                        return null;
                    }
                }
                else
                {
                    await ReturnErrorCause(response);
                    return null;
                }
            }
        }

        /// <summary>
        /// Attaches a file to the technical service order partNumber at plant. userID is recorded
        /// as modifier and the local time as modification date. Document extensions are uploaded
        /// unchanged, and every other file is treated as an image and compressed first. If
        /// compression is needed but no service is registered, null is returned without a request
        /// or an alert.
        /// </summary>
        public async Task<GenericResponse> PostNewAttachment_TSM(string file, string filename, string partNumber, string plant, string userID)
        {
            GetUrl();
     
            // Despite its name, this list holds the extensions that skip compression: a file
            // ending in one of them is uploaded unchanged, and all other files go through the
            // image compression service.
            List<string> allowedTypesToCompress = new List<string>() { "pdf", "xls","xlsx", "doc", "docx" };

            // The address is built in one expression instead of through an action variable;
            // partNumber and plant are not URL-encoded.
            string uriString = URL + "TechnicalService/Orders/Attachment?PartNumber="+ partNumber +"&PlantOwner="+ plant;

            HttpClient client = GetClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));


            // The test is a case-insensitive suffix match without a dot. For example, "Offer.XLSX"
            // matches "xlsx" and is sent raw, while "site.jpg" matches nothing and is compressed.
            if (allowedTypesToCompress.Any(type => filename.EndsWith(type, StringComparison.OrdinalIgnoreCase)))
            {
                byte[] data;
                // Both branches read the whole file into memory first; only the second one
                // transforms the bytes.
                data = File.ReadAllBytes(file);
                using (var form = new MultipartFormDataContent())
                {
                    form.Add(new ByteArrayContent(data, 0, data.Length), "File", filename);
                    // ModifierId and ModificationDate travel as separate text parts next to the
                    // file, in both branches.
                    form.Add(new StringContent(userID), "ModifierId");
                    // Local time is formatted as yyyy-MM-dd HH:mm with the invariant culture, so a
                    // quarter past two in the afternoon is always sent as 14:15, whatever the
                    // device locale.
                    form.Add(new StringContent(DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)), "ModificationDate");

                    var response = await client.PostAsync(uriString, form);
                    if (response.IsSuccessStatusCode == true)
                    {
                        var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                        if (r.success == true)
                        {
                            return r;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                            return null;
                        }
                    }
                    else
                    {
                        await ReturnErrorCause(response);
                        return null;
                    }
                }

            }
            else
            {
                byte[] data;
                data = File.ReadAllBytes(file);

                // Resolved only on the image path, so document uploads work even on a platform
                // without a compression service.
                var compressionService = DependencyService.Get<IImageCompressionService>();

                if (compressionService != null)
                {
                    // The compressed bytes replace the original in the form; the file name stays
                    // as given, so the server still sees the original extension.
                    var compressedData = compressionService.CompressImage(data, file);
                    using (var form = new MultipartFormDataContent())
                    {
                        form.Add(new ByteArrayContent(compressedData, 0, compressedData.Length), "File", filename);
                        form.Add(new StringContent(userID), "ModifierId");
                        form.Add(new StringContent(DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)), "ModificationDate");
                        var response = await client.PostAsync(uriString, form);
                        if (response.IsSuccessStatusCode == true)
                        {
                            var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                            if (r.success == true)
                            {
                                return r;
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                                return null;
                            }
                        }
                        else
                        {
                            await ReturnErrorCause(response);
                            return null;
                        }
                    }
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Adds a spare part to a job service of order partNumber at plant by posting body as JSON.
        /// Returns the envelope or null.
        /// </summary>
        public async Task<GenericResponse> PostNewSparePartService_TSM(string partNumber, string plant, Models.TSM.Orders.SparePartBodyToPost body)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Parts?Plant=" + plant + "&PartNumber=" + partNumber;

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(body);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Records working time on a job service of order partNumber at plant. On success it
        /// returns the typed WorklogPost_Response rather than the generic envelope.
        /// </summary>
        public async Task<Models.TSM.Orders.WorklogPost_Response> PostNewWorkLogInService_TSM(string partNumber, string plant, Models.TSM.Orders.WorkLogToPost workLogBody)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Times?Plant=" + plant + "&PartNumber=" + partNumber;

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(workLogBody);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                // Deserialized directly into the worklog response type, which exposes the same
                // success and error members as the other envelopes.
                var error = JsonConvert.DeserializeObject<Models.TSM.Orders.WorklogPost_Response>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Posts commentBody as a new comment on a job service of order partNumber, and returns the
        /// typed PostCommentResponse on success.
        /// </summary>
        public async Task<PostCommentResponse> PostNewCommentInJobService_TSM(string partNumber, string plant, Models.CommentBodyToPost commentBody)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Comments?Plant=" + plant + "&PartNumber=" + partNumber;

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(commentBody);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<PostCommentResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Posts commentBody as a comment on purchase order idPO owned by plantOwner, and returns
        /// the envelope or null.
        /// </summary>
        public async Task<GenericResponse> PostNewCommentInPO_SRM(int idPO, string plantOwner, Models.CommentBodyToPost commentBody)
        {
            GetUrl();
            string action;
            action = "Purchasing/Orders/Comments?IdPO=" + idPO.ToString() + "&PlantOwner=" + plantOwner;

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(commentBody);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Requests a leaves report for employee idEmployee with body as JSON, and returns the
        /// typed report response or null.
        /// </summary>
        public async Task<Models.HRM.Leaves.LeavesReportResponse> PostNewLeavesReport(int idEmployee, Models.HRM.Leaves.LeavesReportToPost body)
        {
            GetUrl();
            string action;
            action = "HumanResources/Leaves/Reports?IdEmployee=" + idEmployee.ToString();

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(body);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.HRM.Leaves.LeavesReportResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Creates a leave for employee idEmployee as a multipart form, adding the file at
        /// leave.FilePath only when a path is set. Unlike the JSON methods, it never checks the
        /// HTTP status: any response body is parsed, and the envelope's success flag alone decides
        /// the outcome, so ReturnErrorCause is never called.
        /// </summary>
        public async Task<GenericResponse> PostNewLeave(int idEmployee, Models.HRM.Leaves.LeaveToSendModel leave)
        {
            GetUrl();
            string action;
            action = "HumanResources/Leaves?IdEmployee=" + idEmployee.ToString();

            string uriString = URL + action;
            HttpClient client = GetClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // data stays null when the leave has no file, and that later causes the Attachment
            // part to be left out.
            byte[] data = null;

            // Only a null path skips the read; an empty string is still passed to
            // File.ReadAllBytes.
            if (leave.FilePath != null)
                data = File.ReadAllBytes(leave.FilePath);

            using (var form = new MultipartFormDataContent())
            {
                // Dates and times are sent as the strings the model already holds; no parsing or
                // reformatting happens here.
                form.Add(new StringContent(leave.StartDate), "StartDate");
                form.Add(new StringContent(leave.StartTime), "StartTime");
                form.Add(new StringContent(leave.EndDate), "EndDate");
                form.Add(new StringContent(leave.EndTime), "EndTime");
                form.Add(new StringContent(leave.TypeId.ToString()), "TypeId");
                form.Add(new StringContent(leave.ShiftId.ToString()), "ShiftId");
                // Remarks is left out of the form when null or empty, rather than sent as an empty
                // part.
                if (!String.IsNullOrEmpty(leave.Remarks))
                    form.Add(new StringContent(leave.Remarks), "Remarks");
                form.Add(new StringContent(leave.CreationDate), "CreationDate");
                form.Add(new StringContent(leave.CreatorId.ToString()), "CreatorId");
                // The attachment is the last part and uses leave.FileName as its file name, which
                // may differ from the name in FilePath.
                if (data != null)
                    form.Add(new ByteArrayContent(data, 0, data.Length), "Attachment", leave.FileName);
                
                var response = await client.PostAsync(uriString, form);
                // The body is parsed whatever the status. If it yields null, for example from an
                // empty body, the method returns null below without showing any message.
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());

                if (r != null)
                {
                    if (r.success == true)
                    {
                        return r;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Requests an attendance report for employee idEmployee with body as JSON, and returns the
        /// typed response or null.
        /// </summary>
        public async Task<Models.HRM.Attendances.PostAttendancesReportResponse> PostNewAttendancesReport(int idEmployee, Models.HRM.Attendances.AttendancesReportBody_toSend body)
        {
            GetUrl();
            string action;
            action = "HumanResources/Attendance/Reports?IdEmployee=" + idEmployee;

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(body);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.HRM.Attendances.PostAttendancesReportResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Records an attendance for employee idEmployee as multipart text fields. Like
        /// PostNewLeave, it judges the result only by the parsed body and never calls
        /// ReturnErrorCause.
        /// </summary>
        public async Task<GenericResponse> PostNewAttendance(Models.HRM.AttendanceModelToSend attendance, int idEmployee)
        {
            GetUrl();
            string action;
            action = "HumanResources/Attendance?IdEmployee=" + idEmployee.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            using (var form = new MultipartFormDataContent())
            {
                // All date and time values are sent as the strings the model holds, and ids are
                // converted with ToString.
                form.Add(new StringContent(attendance.CheckInDate), "CheckInDate");
                form.Add(new StringContent(attendance.CheckInTime), "CheckInTime");
                form.Add(new StringContent(attendance.CheckOutDate), "CheckOutDate");
                form.Add(new StringContent(attendance.CheckOutTime), "CheckOutTime");
                form.Add(new StringContent(attendance.TypeId.ToString()), "TypeId");
                form.Add(new StringContent(attendance.ShiftId.ToString()), "ShiftId");
                form.Add(new StringContent(attendance.CreationDate), "CreationDate");
                form.Add(new StringContent(attendance.CreatorId.ToString()), "CreatorId");
                // Latitude and Longitude are each added only when non-empty, so one of them can be
                // sent without the other.
                if (!String.IsNullOrEmpty(attendance.Latitude))
                    form.Add(new StringContent(attendance.Latitude), "Latitude");
                if (!String.IsNullOrEmpty(attendance.Longitude))
                    form.Add(new StringContent(attendance.Longitude), "Longitude");

                var response = await client.PostAsync(uriString, form);
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());

                if (r != null)
                {
                    if (r.success == true)
                    {
                        return r;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends expense report idReport with BodyToSend as JSON, and returns the typed
        /// SendReportResponse on success. When the API reports failure, a warning message is shown
        /// instead of the error message if both are present.
        /// </summary>
        public async Task<SendReportResponse> SendNewReport(SendReportBody BodyToSend, int idReport)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/ExpenseReports/Send?IdExpenseReport=" + idReport.ToString();

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(BodyToSend);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<SendReportResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    // A warning is shown under the Alert title instead of Error. With neither a
                    // warning nor an error, the method returns null without showing anything.
                    if (r.warning != null)
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, r.warning.info, AppResources.Ok);
                    else if (r.error != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    }
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Creates an expense report for employee iduser from newReport, and returns the typed
        /// ReportResponse on success or null otherwise.
        /// </summary>
        public async Task<ReportResponse> PostNewReport(AddReportModel newReport, int iduser)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/ExpenseReports?IdEmployee=" + iduser.ToString();

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(newReport);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<ReportResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Creates an expense for employee iduser from newExpense, and returns the typed
        /// ExpenseResponse on success or null otherwise.
        /// </summary>
        public async Task<ExpenseResponse> PostNewExpense(AddExpenseModel newExpense, int iduser)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses?IdEmployee=" + iduser.ToString();

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(newExpense);
            
            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<ExpenseResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Attaches a file to expense idExpense, with creation date, type and creator as text
        /// parts. A path ending in ".pdf" is uploaded from the fileBytes array supplied by the
        /// caller; any other path is read from disk and compressed. fileBytes is therefore used
        /// only for PDFs, and the image branch returns null without a request when no compression
        /// service is registered.
        /// </summary>
        public async Task<GenericResponse> PostAttachment(int typeID, string file, string date, int idExpense, string filename, string idUser, byte[] fileBytes)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses/Attachments?IdExpense=" + idExpense.ToString();

            string uriString = URL + action;
            // typeID is turned into text because multipart fields are sent as strings.
            string type = Convert.ToString(typeID);

            HttpClient client = GetClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // This match is case-sensitive and tests the path in file, not filename. A path ending
            // in ".PDF" therefore takes the compression branch.
            if (file.EndsWith(".pdf"))
            {
                using (var form = new MultipartFormDataContent())
                {
                    form.Add(new StringContent(date), "CreationDate");
                    form.Add(new StringContent(type), "TypeId");
                    form.Add(new StringContent(idUser), "CreatorId");
                    // The caller's fileBytes is posted without reading the file from disk, so it
                    // has to hold the whole PDF.
                    form.Add(new ByteArrayContent(fileBytes, 0, fileBytes.Length), "File", filename);

                    var response = await client.PostAsync(uriString, form);
                    if (response.IsSuccessStatusCode == true)
                    {
                        var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                        if (r.success == true)
                        {
                            return r;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                            return null;
                        }
                    }
                    else
                    {
                        await ReturnErrorCause(response);
                        return null;
                    }
                }
            }
            else
            {
                byte[] data;
                data = File.ReadAllBytes(file);

                var compressionService = DependencyService.Get<IImageCompressionService>();

                if (compressionService != null)
                {
                    // Non-PDF attachments are assumed to be images and always compressed before
                    // upload.
                    var compressedData = compressionService.CompressImage(data, file);
                    using (var form = new MultipartFormDataContent())
                    {
                        form.Add(new StringContent(date), "CreationDate");
                        form.Add(new StringContent(type), "TypeId");
                        form.Add(new StringContent(idUser), "CreatorId");
                        form.Add(new ByteArrayContent(compressedData, 0, compressedData.Length), "File", filename);
                        var response = await client.PostAsync(uriString, form);
                        if (response.IsSuccessStatusCode == true)
                        {
                            var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                            if (r.success == true)
                            {
                                return r;
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                                return null;
                            }
                        }
                        else
                        {
                            await ReturnErrorCause(response);
                            return null;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Adds an attendee of type typeID to expense idExpense, recording idUser and date as
        /// creator and creation date. personID may be null, and default Newtonsoft settings then
        /// write PersonId as JSON null.
        /// </summary>
        public async Task<GenericResponse> PostAttendee(int typeID, int? personID, string date, int idExpense, int idUser)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses/Attendees?IdExpense=" + idExpense.ToString();
            string uriString = URL + action;

            AddAttendeeModel att = new AddAttendeeModel()
            {
                TypeId = typeID,
                PersonId = personID,
                CreatorId = idUser,
                CreationDate = date
            };
            string json = JsonConvert.SerializeObject(att);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        #endregion

        #region PUT Methods


        /// <summary>
        /// Edits comment idComment of a job service at plant with a PUT of model as JSON. Returns
        /// the envelope or null.
        /// </summary>
        public async Task<GenericResponse> TSM_EditCommentInJobService(string plant, int idComment, Models.CommentModelToPUT model)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Comments?Plant=" + plant + "&IdComment=" + idComment.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();
            // The model is serialized straight into the request content, with no intermediate
            // string variable.
            StringContent content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Updates technical assistance report idTAR at plant with a PUT of model. Returns the
        /// envelope or null.
        /// </summary>
        public async Task<GenericResponse> TSM_EditTAR(string plant, int idTAR, Models.TSM.Reports.TSM_ReportModelToPUT model)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Reports?Plant=" + plant + "&IdTechnicalAssistanceReport=" + idTAR.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();
            StringContent content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Signs report IdReport for teltarexSite on behalf of signatory. base64sign is the
        /// signature data and fullName the signer's name. Returns the envelope on success, and null
        /// otherwise.
        /// </summary>
        public async Task<GenericResponse> TSM_SignReport(string base64sign, int IdReport, string fullName, string teltarexSite, string signatory)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Reports/Sign?PlantOwner=" + teltarexSite + "&IdTechnicalAssistanceReport=" + IdReport.ToString() + "&Signatory=" + signatory;

            string uriString = URL + action;

            // This body sends an empty DateTime string, while SignPO fills the same field with the
            // current local time.
            string json = JsonConvert.SerializeObject(new Models.SignModel() {DateTime = string.Empty, FullName = fullName, Signature = base64sign});

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Updates spare part idComponent of a job service at plant with a PUT of model. Returns
        /// the envelope or null.
        /// </summary>
        public async Task<GenericResponse> EditSparePartInJobService_TSM(string plant, int idComponent, Models.TSM.Orders.EditSparePartModel model)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Parts?Plant=" + plant + "&IdComponent=" + idComponent.ToString();

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(model);

            HttpClient client = GetClient();

            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Moves service part idPartNumb through workflow transition idTransition at plantOwner.
        /// The JSON body carries remarks, the current local time and creatorID. Returns the
        /// envelope or null.
        /// </summary>
        public async Task<GenericResponse> ChangeServiceTSMStatus(int idPartNumb, int idTransition, string plantOwner, string remarks, int creatorID)
        {
            // A Dictionary<string, string> serializes to a flat JSON object, here with the keys
            // Remarks, CreationDate and CreatorId, all as string values.
            Dictionary<string, string> postData = new Dictionary<string, string>();

            // Remarks is always present: null or empty input becomes an empty string, so the key
            // is never missing from the body.
            if (!string.IsNullOrEmpty(remarks))
            {
                postData.Add("Remarks", remarks);
            }
            else
            {
                postData.Add("Remarks", "");
            }
            // The timestamp uses the invariant culture and minute precision, for example 09:30
            // rather than a locale form.
            postData.Add("CreationDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            postData.Add("CreatorId", creatorID.ToString());

            // GetUrl runs after the body is built; the order does not matter, because neither step
            // depends on the other.
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Transition?IdPartnumber=" + idPartNumb.ToString() + "&IdTransition=" + idTransition.ToString() + "&PlantOwner=" + plantOwner;

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(postData);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }


        /// <summary>
        /// Updates leave idLeave with a multipart PUT. The fields mirror PostNewLeave, except that
        /// ModificationDate and ModifierId replace the creation fields. As in PostNewLeave, the
        /// outcome is judged from the parsed body alone.
        /// </summary>
        public async Task<GenericResponse> EditLeave(Models.HRM.Leaves.LeaveModelToEdit leave, int idLeave)
        {
            GetUrl();
            string action;
            action = "HumanResources/Leaves?IdLeave=" + idLeave.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            byte[] data = null;

            // The attachment is re-sent only when the edited model has a file path; otherwise no
            // Attachment part is added.
            if (leave.FilePath != null)
                data = File.ReadAllBytes(leave.FilePath);

            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StringContent(leave.StartDate), "StartDate");
                form.Add(new StringContent(leave.StartTime), "StartTime");
                form.Add(new StringContent(leave.EndDate), "EndDate");
                form.Add(new StringContent(leave.EndTime), "EndTime");
                form.Add(new StringContent(leave.TypeId.ToString()), "TypeId");
                form.Add(new StringContent(leave.ShiftId.ToString()), "ShiftId");
                if (!String.IsNullOrEmpty(leave.Remarks))
                    form.Add(new StringContent(leave.Remarks), "Remarks");
                form.Add(new StringContent(leave.ModificationDate), "ModificationDate");
                form.Add(new StringContent(leave.ModifierId.ToString()), "ModifierId");
                if (data != null)
                    form.Add(new ByteArrayContent(data, 0, data.Length), "Attachment", leave.FileName);

                // PutAsync accepts the multipart form directly, so no hand-built request message
                // is needed for this PUT.
                var response = await client.PutAsync(uriString, form);
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());

                if (r != null)
                {
                    if (r.success == true)
                    {
                        return r;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Updates attendance idAttendance with a multipart PUT. Unlike PostNewAttendance, it sends
        /// no coordinates; like it, it ignores the HTTP status and decides from the parsed body.
        /// </summary>
        public async Task<GenericResponse> EditAttendance(Models.HRM.AttendanceModelToSend attendance, int idAttendance)
        {
            GetUrl();
            string action;
            action = "HumanResources/Attendance?IdAttendance=" + idAttendance.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StringContent(attendance.CheckInDate), "CheckInDate");
                form.Add(new StringContent(attendance.CheckInTime), "CheckInTime");
                form.Add(new StringContent(attendance.CheckOutDate), "CheckOutDate");
                form.Add(new StringContent(attendance.CheckOutTime), "CheckOutTime");
                form.Add(new StringContent(attendance.TypeId.ToString()), "TypeId");
                form.Add(new StringContent(attendance.ShiftId.ToString()), "ShiftId");
                form.Add(new StringContent(attendance.ModificationDate), "ModificationDate");
                form.Add(new StringContent(attendance.ModifierId.ToString()), "ModifierId");


                var response = await client.PutAsync(uriString, form);
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());

                if (r != null)
                {
                    if (r.success == true)
                    {
                        return r;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Signs expense report id as the employee. Signatory is fixed to Employee in the query,
        /// and FullName and DateTime are sent as empty strings. Returns the envelope or null.
        /// </summary>
        public async Task<GenericResponse> SignReport(string base64sign, int id)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/ExpenseReports/Sign?IdExpenseReport=" + id.ToString() + "&Signatory=Employee";

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(new Models.SignModel() {DateTime="", FullName="", Signature= base64sign });

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Signs purchase orders given by ids for plant teltarexSite, stamping the current local
        /// time and the signer's full name. Returns the envelope or null.
        /// </summary>
        public async Task<GenericResponse> SignPO(string base64sign, string ids, string fullName, string teltarexSite)
        {
            GetUrl();
            string action;
            // ids is inserted exactly as given, so the caller decides its format and any encoding.
            action = "Purchasing/Orders/Sign?IdPO=" + ids + "&PlantOwner=" + teltarexSite;

            string uriString = URL + action;

            // The signing time uses the same invariant yyyy-MM-dd HH:mm format as the other
            // timestamps in this class.
            string json = JsonConvert.SerializeObject(new Models.SignModel() { DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), FullName = fullName, Signature = base64sign });

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Uses the same three-key body as ChangeServiceTSMStatus, but applies transition
        /// idTransition to purchase order idPO owned by plantOwner.
        /// </summary>
        public async Task<GenericResponse> ChangeStatusPO(int idPO, int idTransition, string plantOwner, string remarks, int creatorID)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(remarks))
            {
                postData.Add("Remarks", remarks);
            }
            else
            {
                postData.Add("Remarks", "");
            }
            postData.Add("CreationDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            postData.Add("CreatorId", creatorID.ToString());

            GetUrl();
            string action;
            action = "Purchasing/Orders/Transition?IdPO=" + idPO.ToString() + "&IdTransition=" + idTransition.ToString() + "&PlantOwner=" + plantOwner;

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(postData);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Updates expense idExpense with EditedExpense as JSON, and returns the envelope or null.
        /// </summary>
        public async Task<GenericResponse> EditExpense(EditExpenseModel EditedExpense, int idExpense)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses?IdExpense=" + idExpense.ToString();

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(EditedExpense);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Updates expense report idReport with EditedReport as JSON, and returns the envelope or
        /// null.
        /// </summary>
        public async Task<GenericResponse> EditReport(EditReportModel EditedReport, int idReport)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/ExpenseReports?IdExpenseReport=" + idReport.ToString();

            string uriString = URL + action;
            string json = JsonConvert.SerializeObject(EditedReport);

            HttpClient client = GetClient();
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PutAsync(uriString, content);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        #endregion

        #region DELETE Methods

        /// <summary>
        /// Removes attachment fileName from the technical service order partNumber at plant,
        /// returning true only when the API confirms success. The request is a DELETE that carries
        /// a JSON body with the user id and a timestamp.
        /// </summary>
        public async Task<bool> DeleteAttachmentFromService_TSM(string partNumber, string fileName, string plant, int userId)
        {
            GetUrl();
            string action;
            // The attachment is identified by file name in the query, not by an id.
            action = "TechnicalService/Orders/Attachment?PartNumber=" + partNumber + "&FileName=" + fileName + "&PlantOwner=" + plant;

            string uriString = URL + action;

            HttpClient client = GetClient();

            // This timestamp includes seconds and passes no culture, unlike the invariant
            // yyyy-MM-dd HH:mm stamps used elsewhere in this class.
            Dictionary<string, string> postData = new Dictionary<string, string>()
            {
                { "user_id",  userId.ToString()},
                { "datetime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
            };

            // HttpClient.DeleteAsync cannot carry content, so a hand-built HttpRequestMessage with
            // HttpMethod.Delete is used to send a body.
            HttpRequestMessage request = new HttpRequestMessage()
            {
                Method = HttpMethod.Delete,
                RequestUri = new Uri(uriString),
                Content = new StringContent(JsonConvert.SerializeObject(postData), Encoding.UTF8, "application/json")
            };

            // SendAsync still applies the client's default headers, including the Authorization
            // header.
            var response = await client.SendAsync(request);

            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    // Only a boolean reaches the caller, so any data in the envelope is discarded.
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return false;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return false;
            }
        }

        /// <summary>
        /// Deletes spare part idComponent at plant with a body-less DELETE. Every failure,
        /// including HTTP errors, is folded into false after the user has been notified.
        /// </summary>
        public async Task<bool> DeletePartFromJobService_TSM(int idComponent, string plant)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Parts?IdComponent=" + idComponent.ToString() + "&Plant=" + plant;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.DeleteAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var answer = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (answer.success == true)
                {
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, answer.error.info, AppResources.Ok);
                    return false;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return false;
            }
        }

        /// <summary>
        /// Deletes working-time entry id at plant, returning true only when the API confirms
        /// success.
        /// </summary>
        public async Task<bool> DeleteWorkLogInJobService_TSM(int id, string plant)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Times?Plant=" + plant + "&IdWorkingTime=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.DeleteAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return false;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return false;
            }
        }

        /// <summary>
        /// Deletes job service comment id at plant, returning true only when the API confirms
        /// success.
        /// </summary>
        public async Task<bool> DeleteCommentInJobService_TSM(int id, string plant)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services/Comments?Plant=" + plant + "&IdComment=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.DeleteAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return false;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return false;
            }
        }

        /// <summary>
        /// Deletes attendance id with a body-less DELETE, returning true or false.
        /// </summary>
        public async Task<bool> DeleteAttendance(int id)
        {
            GetUrl();
            string action;
            action = "HumanResources/Attendance?IdAttendance=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.DeleteAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return false;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return false;
            }
        }

        /// <summary>
        /// Deletes leave id with a body-less DELETE, returning true or false.
        /// </summary>
        public async Task<bool> DeleteLeave(int id)
        {
            GetUrl();
            string action;
            action = "HumanResources/Leaves?IdLeave=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.DeleteAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return false;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return false;
            }
        }

        /// <summary>
        /// Deletes expense report id, sending date and idUser as ModificationDate and ModifierId in
        /// the DELETE body, and returns true only on confirmed success.
        /// </summary>
        public async Task<bool> DeleteReport(int id, string date, int idUser)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/ExpenseReports?IdExpenseReport=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            BodyToDelete toSend = new BodyToDelete()
            {
                ModificationDate = date,
                ModifierId = idUser
            };

            // As in DeleteAttachmentFromService_TSM, a request message is needed to attach the
            // body to a DELETE.
            HttpRequestMessage request = new HttpRequestMessage()
            {
                Method = HttpMethod.Delete,
                RequestUri = new Uri(uriString),
                Content = new StringContent(JsonConvert.SerializeObject(toSend), Encoding.UTF8, "application/json")
            };

            var response = await client.SendAsync(request);

            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return false;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return false;
            }
        }

        /// <summary>
        /// Deletes expense id with a body-less DELETE, unlike the report, attendee and attachment
        /// deletions, which record the modifier.
        /// </summary>
        public async Task<bool> DeleteExpense(int id)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses?IdExpense=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.DeleteAsync(uriString);

            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return false;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return false;
            }
        }

        /// <summary>
        /// Removes attendee id from an expense, recording date and idUser as modification data, and
        /// returns the envelope or null. The request is built before the client, which does not
        /// affect the result.
        /// </summary>
        public async Task<GenericResponse> DeleteAttendeeFromExpense(int id, string date, int idUser)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses/Attendees?IdAttendee=" + id.ToString();

            string uriString = URL + action;
            
            BodyToDelete toSend = new BodyToDelete()
            {
                ModificationDate = date,
                ModifierId = idUser
            };

            HttpRequestMessage request = new HttpRequestMessage()
            {
                Method = HttpMethod.Delete,
                RequestUri = new Uri(uriString),
                Content = new StringContent(JsonConvert.SerializeObject(toSend), Encoding.UTF8, "application/json")
            };

            HttpClient client = GetClient();

            var response = await client.SendAsync(request);

            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Removes attachment id from an expense, recording date and idUser, and returns the
        /// envelope or null.
        /// </summary>
        public async Task<GenericResponse> DeleteAttachmentFromExpense(int id, string date, int idUser)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses/Attachments?IdAttachment=" + id.ToString();

            string uriString = URL + action;

            BodyToDelete toSend = new BodyToDelete()
            {
                ModificationDate = date,
                ModifierId = idUser
            };

            HttpRequestMessage request = new HttpRequestMessage()
            {
                Method = HttpMethod.Delete,
                RequestUri = new Uri(uriString),
                Content = new StringContent(JsonConvert.SerializeObject(toSend), Encoding.UTF8, "application/json")
            };

            HttpClient client = GetClient();

            var response = await client.SendAsync(request);

            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                // A non-success status returns null directly without ReturnErrorCause, so in that
                // case there is no popup, alert or App Center report.
                return null;
            }
        }
        #endregion

        #region GET Methods

        /// <summary>
        /// Lists the boxes of warehouse and returns the typed response or null. The GET methods
        /// below follow the same sequence of status check, envelope success check, alert and null,
        /// and differ in path, query and result type.
        /// </summary>
        public async Task<Models.WMS.Packing.WMS_FetchBoxesResponse> FetchBoxesWMS_Response(string warehouse)
        {
            GetUrl();

            string action;
            action = "Warehouse/Boxes/List?Warehouse=" + warehouse;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {

                var r = JsonConvert.DeserializeObject<Models.WMS.Packing.WMS_FetchBoxesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the leave summary of employee idEmployee for year, optionally limited to plants.
        /// Returns the typed summary or null.
        /// </summary>
        public async Task<Models.HRM.Leaves.Summary.LeavesSummaryResponse> FetchLeavesSummary(string year, string plants, int idEmployee)
        {
            GetUrl();

            string action;
            action = "HumanResources/Leaves/Summary?Year=" + year + "&IdEmployee=" + idEmployee;

            // plants is appended only when non-empty, so an empty value sends no plant filter at
            // all rather than an empty one.
            if (!string.IsNullOrEmpty(plants))
            {
                action += "&Plants=" + plants;
            }

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {

                var r = JsonConvert.DeserializeObject<Models.HRM.Leaves.Summary.LeavesSummaryResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list of job descriptions; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.HRM.JobDescriptionListResponse> FetchJobDescriptionList()
        {
            GetUrl();

            string action;

            action = "HumanResources/JobDescriptions/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {

                var r = JsonConvert.DeserializeObject<Models.HRM.JobDescriptionListResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Requests an export of technical assistance report idReport for plant in language lang.
        /// Only the envelope comes back, not a file stream.
        /// </summary>
        public async Task<GenericResponse> TSM_ExportReport(int idReport, string plant, string lang)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Reports/Export?PlantOwner="+ plant +"&IdTechnicalAssistanceReport=" + idReport.ToString()+"&Lang="+lang;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var error = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (error.success == true)
                {
                    return error;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, error.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Downloads a quality drawing as a raw stream. A 2xx response whose content type is JSON
        /// is treated as an error envelope and passed to ReturnErrorCause. Any other successful
        /// body is returned as an open stream, which the caller then reads and disposes.
        /// </summary>
        public async Task<Stream> GetQualityDrawingsDocument(int? idDrawing, int? revision)
        {
            GetUrl();

            // Both ids are nullable. A null id is concatenated as nothing, so a null drawing with
            // revision 3 gives IdDrawing=&Revision=3.
            string action = "Quality/Drawings/Drawing?IdDrawing=" + idDrawing + "&Revision=" + revision;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode)
            {
                // A response without a content type skips the JSON check and goes straight to the
                // stream.
                if (response.Content.Headers.ContentType?.MediaType is not null)
                    if (response.Content.Headers.ContentType.MediaType.StartsWith("application/json"))
                    {
                        // ReturnErrorCause reads this JSON body as an error envelope even though
                        // the status was successful.
                        await ReturnErrorCause(response);
                        return null;
                    }

                var stream = await response.Content.ReadAsStreamAsync();

                // An unreadable stream shows the PDF_ErrorDownloading alert instead of being
                // returned.
                if (stream.CanRead)
                {
                    return stream;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.PDF_ErrorDownloading, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists quality documents for year, order and serialNumber, all passed unencoded. Returns
        /// the typed list or null.
        /// </summary>
        public async Task<Models.QualityDocumentsResponse> GetQualityDocuments(string year, string order, string serialNumber)
        {
            GetUrl();

            string action;
            action = "Quality/Documents/List?Year="+ year+"&Order="+order+"&SerialNumber="+serialNumber;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.QualityDocumentsResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    // Error code 715 returns null with no alert; every other failure code shows
                    // the server text.
                    if(r.error.code != 715)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    }
  
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Looks up a technical service order by code at plant, and returns the typed find result
        /// or null.
        /// </summary>
        public async Task<Models.TSM.Orders.FindServiceResponse> TS_FindService(string plant, string code)
        {
            GetUrl();

            string action;
            action = "TechnicalService/Orders/Services/Find?Code="+code+"&Plant="+plant;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.TSM.Orders.FindServiceResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Finds technical service modules with serialNumber at plant, and returns the typed result
        /// or null.
        /// </summary>
        public async Task<Models.TSM.FetchModuleResponse> FetchTSModules(string plant, string serialNumber)
        {
            GetUrl();

            string action;
            action = "TechnicalService/Modules/Find?Plant=" + plant + "&SerialNumber=" + serialNumber;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.TSM.FetchModuleResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists technical assistance reports for plants between fromDate and toDate. All three
        /// values are passed through as query text in whatever format the caller supplies.
        /// </summary>
        public async Task<Models.TSM.Reports.TS_ReportsResponse> GetTSMReportsByPlants(string plants, string fromDate, string toDate)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Reports?FromDate="+ fromDate +"&ToDate="+ toDate +"&Plants="+ plants;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.TSM.Reports.TS_ReportsResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }
   
        /// <summary>
        /// Lists technical service orders for plants between fromDate and toDate, with the same
        /// pass-through query handling as GetTSMReportsByPlants.
        /// </summary>
        public async Task<Models.TSM.Orders.ServicesResponse> GetServicesByPlants(string plants, string fromDate, string toDate)
        {
            GetUrl();
            string action;
            action = "TechnicalService/Orders/Services?FromDate="+fromDate+"&ToDate="+toDate+"&Plants=" + plants;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.TSM.Orders.ServicesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists warehouse categories, deserialized with the same response type that
        /// GetCategoriesSales uses for sales categories.
        /// </summary>
        public async Task<Models.PCM.CategoriesSalesResponse> GetCategoriesWarehouse()
        {
            GetUrl();

            string action;
            action = "Warehouse/Categories/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.CategoriesSalesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Finds an article by reference in the preferred warehouse. The warehouse code comes from
        /// the PreferedWarehouse_WMS preference and falls back to EWHQ when none is saved.
        /// </summary>
        public async Task<Models.WMS.FindArticleResponse> Get_WMS_FindArticle(string reference)
        {
            GetUrl();
            string warehouse = Preferences.Get("PreferedWarehouse_WMS", "EWHQ");

            string action;
            // UrlEncode turns a space into + and & into %26, so a reference such as "A&B 1" stays
            // a single query value.
            action = "Warehouse/Articles/Find?Warehouse=" + warehouse + "&Reference=" + System.Web.HttpUtility.UrlEncode(reference);

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.WMS.FindArticleResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    if (r.error.code == 742) //There are no articles to show
                        await Application.Current.MainPage.DisplayAlert("", AppResources.Wrong_Reference_Articles, AppResources.Ok);
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists the inventory of category categoryID in the preferred warehouse, with the same
        /// preference fallback as Get_WMS_FindArticle.
        /// </summary>
        public async Task<Models.WMS.WMS_ArticlesResponse> Get_WMSArticlesByCategory(int categoryID)
        {
            GetUrl();
            string warehouse = Preferences.Get("PreferedWarehouse_WMS", "EWHQ");

            string action;
            action = "Warehouse/Inventory/List?Warehouse=" + warehouse + "&IdCategory=" + categoryID;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.WMS.WMS_ArticlesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    if (r.error.code == 742) //There are no articles to show
                        await Application.Current.MainPage.DisplayAlert("", AppResources.Wrong_Reference_Articles, AppResources.Ok);
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists inventory matching an encoded reference in the preferred warehouse. Codes 742 and
        /// 706 both show the localized NoArticlesToShow text with an empty title.
        /// </summary>
        public async Task<Models.WMS.WMS_ArticlesResponse> Get_WMSArticlesByReference(string reference)
        {
            GetUrl();
            string warehouse = Preferences.Get("PreferedWarehouse_WMS", "EWHQ");

            string action;
            action = "Warehouse/Inventory/List?Warehouse="+warehouse+"&Reference="+ System.Web.HttpUtility.UrlEncode(reference);

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.WMS.WMS_ArticlesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    if (r.error.code == 742 || r.error.code == 706) //There are no articles to show
                        await Application.Current.MainPage.DisplayAlert("", AppResources.NoArticlesToShow, AppResources.Ok);
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list of car OEMs; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.CRM.CarOEMSResponse> GetCarOEMSList()
        {
            GetUrl();

            string action;
            action = "Common/Caroems/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CRM.CarOEMSResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list of connector manufacturers; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.CCM.ManufacturersResponse> GetManufacturersList()
        {
            GetUrl();

            string action;
            action = "Common/Connectors/Manufacturers";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CCM.ManufacturersResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list of sales customers; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.CRM.CustomersListResponse> GetCustomersList()
        {
            GetUrl();

            string action;
            action = "Sales/Customers/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CRM.CustomersListResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches detection prices for plant in currency. A currency the plant does not support
        /// gets a localized message instead of the server text.
        /// </summary>
        public async Task<Models.PCM.DetectionsPricesResponse> GetDetectionsPrices(string plant, string currency)
        {
            GetUrl();

            string action;
            action = "Sales/Detections/Prices?Plant=" + plant +"&Currency=" + currency;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.DetectionsPricesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    if (r.error.code == 737) //Currency not supported by plant
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.CurrencyNotSupportedByPlant, AppResources.Ok);
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists detections filtered by category, reference, both or neither. For example,
        /// IdCategory 5 with reference "AB" gives ?IdCategory=5&amp;Reference=AB, reference alone
        /// gives ?Reference=AB, and neither leaves the path ending in a bare ?.
        /// </summary>
        public async Task<Models.PCM.DetectionsResponse> GetDetectionsList(int? IdCategory, string reference)
        {
            GetUrl();

            string action;
            action = "Sales/Detections/List?";

            if (IdCategory != null)
            {
                action += string.Format("IdCategory={0}", IdCategory);
                // The separator is added only when a reference will follow, so a category alone
                // produces no trailing &.
                if (!string.IsNullOrEmpty(reference))
                {
                    action += "&";
                }
            }

            if (!string.IsNullOrEmpty(reference))
            {
                // The reference is appended as given, without UrlEncode.
                action = action + "Reference=" + reference;
            }

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {

                var r = JsonConvert.DeserializeObject<Models.PCM.DetectionsResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches module prices for plant in currency, with the same localized handling of
        /// unsupported currencies as GetDetectionsPrices.
        /// </summary>
        public async Task<Models.PCM.ModulesPricesResponse> GetModulesPrices(string plant, string currency)
        {
            GetUrl();

            string action;
            action = "Sales/Modules/Prices?Plant=" + plant+"&Currency=" + currency;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.ModulesPricesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    if (r.error.code == 737) //Currency not supported by plant
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.CurrencyNotSupportedByPlant, AppResources.Ok);
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list of module templates; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.PCM.ModulesTemplatesResponse> GetModulesTemplates()
        {
            GetUrl();

            string action;
            action = "Sales/Templates/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.ModulesTemplatesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists modules, optionally for one template. A null or empty idTemplate lists all of
        /// them; otherwise ?IdTemplate= becomes the only query parameter.
        /// </summary>
        public async Task<Models.PCM.ModulesListResponse> GetModulesList(string idTemplate = null)
        {
            GetUrl();

            string action;
            action = "Sales/Modules/List";

            if(!string.IsNullOrEmpty(idTemplate))
            {
                action = action+ "?IdTemplate="+ idTemplate;
            }

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.ModulesListResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the currencies available per sales plant; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.PCM.SalesPlantsCurrenciesResponse> GetPlantsCurrencies()
        {
            GetUrl();

            string action;
            action = "Sales/Plants/Currencies";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.SalesPlantsCurrenciesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the prices of one article for plant and currency. The reference is URL-encoded,
        /// and the unsupported-currency code gets a localized message.
        /// </summary>
        public async Task<Models.PCM.ArticlePriceResponse> GetArticlePrices(string reference, string plant, string currency)
        {
            GetUrl();

            string action;
            action = "Sales/Articles/Prices?Plant="+plant+"&Currency="+currency+"&Reference=" + System.Web.HttpUtility.UrlEncode(reference);

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.ArticlePriceResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    if(r.error.code == 737) //Currency not supported by plant
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.CurrencyNotSupportedByPlant, AppResources.Ok);
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists sales articles of category id, and returns the typed list or null.
        /// </summary>
        public async Task<Models.PCM.ArticlesResponse> GetArticlesByCategory(int id)
        {
            GetUrl();

            string action;
            action = "Sales/Articles/List?IdCategory=" + id;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.ArticlesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists sales articles matching an encoded reference. A reference with no matches gets the
        /// localized wrong-reference text with an empty title.
        /// </summary>
        public async Task<Models.PCM.ArticlesResponse> GetArticlesByReference(string reference)
        {
            GetUrl();

            string action;
            action = "Sales/Articles/List?Reference=" + System.Web.HttpUtility.UrlEncode(reference);

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.ArticlesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    if (r.error.code == 742) //There are no articles with this Reference to show
                        await Application.Current.MainPage.DisplayAlert("", AppResources.Wrong_Reference_Articles, AppResources.Ok);
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);

                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the sales categories; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.PCM.CategoriesSalesResponse> GetCategoriesSales()
        {
            GetUrl();

            string action;
            action = "Sales/Categories/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.CategoriesSalesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the connector families; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.CCM.ConnectorFamilies> GetTranslatedConnectorFamilies()
        {
            GetUrl();

            string action;
            action = "Common/Connectors/Families";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CCM.ConnectorFamilies>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the companies' meal budgets; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.HRM.MealBudgetsResponse> GetMealBudget()
        {
            GetUrl();

            string action;
            action = "Accounting/Companies/MealBudget";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {

                var r = JsonConvert.DeserializeObject<Models.HRM.MealBudgetsResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Searches connectors with optional filters, one page at a time. Each filter is appended
        /// only when supplied. The query always starts with a fixed, very wide FromDate and ToDate,
        /// so the date range leaves all narrowing to the other filters.
        /// </summary>
        public async Task<Models.CCM.ConnectorsInfo> GetSearchOfConnectors(string reference, EnumeratedItem family = null, EnumeratedItem subfamily = null, Models.CCM.ColorClass color = null, EnumeratedItem gender = null, EnumeratedItem company = null, bool? isSealed = null, int? numberCavities = null, int offSet = 0)
        {
            GetUrl();

            string action;
            action = "Common/Connectors/List?FromDate=1900-01-01&ToDate=9999-12-31";

            if (!string.IsNullOrEmpty(reference))
            {

                // Only the reference is URL-encoded; the other filters are numeric ids or fixed
                // literals.
                action = action + "&Reference=" + System.Web.HttpUtility.UrlEncode(reference);
            }

            if (family != null)
            {

                // Each object filter contributes only its Id, so the rest of the selected item
                // plays no part in the query.
                action += string.Format("&IdFamily={0}", family.Id);
            }

            if (subfamily != null)
            {

                action += string.Format("&IdSubfamily={0}", subfamily.Id);
            }

            if (color != null)
            {
                action += string.Format("&IdColor={0}", color.Id);
            }

            if (numberCavities != null)
            {
                action += string.Format("&Cavities={0}", numberCavities);
            }

            if (isSealed != null)
            {
                // A null isSealed leaves the filter out, so sealed and unsealed connectors both
                // match; true and false send the lowercase literals.
                if ((bool)isSealed)
                {
                    action += "&Sealed=true";
                }
                else
                {
                    action += "&Sealed=false";
                }
            }

            if (gender != null)
            {
                // The gender filter is sent under the parameter name IdTerminal.
                action += string.Format("&IdTerminal={0}", gender.Id);
            }

            if (company != null)
            {
                action += string.Format("&IdCompany={0}", company.Id);
            }

            // The page size comes from the CounterItemsInPages preference, default 100. With
            // offSet 200 and no saved preference the query ends in &Offset=200&Limit=100, which is
            // the third page.
            action += string.Format("&Offset={0}&Limit={1}", offSet, Preferences.Get("CounterItemsInPages", 100));


            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CCM.ConnectorsInfo>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists leaves of employee idEmployee between fromDate and toDate. Split=True is always
        /// sent.
        /// </summary>
        public async Task<Models.HRM.Leaves.LeavesResponse> GetLeavesEmployee(int idEmployee, string fromDate, string toDate)
        {
            GetUrl();
            string action;
            action = "HumanResources/Leaves/List?FromDate=" + fromDate + "&ToDate=" + toDate + "&Split=True&IdEmployee=" + idEmployee.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {

                var r = JsonConvert.DeserializeObject<Models.HRM.Leaves.LeavesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list of shifts; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.HRM.Attendances.ShiftsResponse> GetShifts()
        {
            GetUrl();
            string action;
            action = "HumanResources/Shifts/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.HRM.Attendances.ShiftsResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists attendances of employee idEmployee between fromDate and toDate. Returns the typed
        /// list or null.
        /// </summary>
        public async Task<Models.HRM.Attendances.AttendancesResponse> GetAttendancesEmployee(int idEmployee, string fromDate, string toDate)
        {
            GetUrl();
            string action;
            action = "HumanResources/Attendance/List?FromDate=" + fromDate + "&ToDate=" + toDate + "&IdEmployee=" + idEmployee.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {

                var r = JsonConvert.DeserializeObject<Models.HRM.Attendances.AttendancesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Requests an export of purchase order idPO for plant in language lang. Only the envelope
        /// comes back.
        /// </summary>
        public async Task<GenericResponse> ExportPO(int idPO, string plant, string lang)
        {
            GetUrl();

            string action;
            action = "Purchasing/Orders/Export?IdPo=" + idPO.ToString() + "&PlantOwner="+ plant + "&Lang="+lang;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Looks up a purchase order by code at plant, and returns the typed order info or null.
        /// </summary>
        public async Task<Models.SRM.InfoPOModel> GetPOInfo(string plant, string code)
        {
            GetUrl();

            string action;
            action = "Purchasing/Orders/Find?Plant=" + plant + "&Code=" + code;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {

                var r = JsonConvert.DeserializeObject<Models.SRM.InfoPOModel>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists open purchase orders for plant and currency. specialCases is appended verbatim, so
        /// it must begin with &amp; and already be valid query text. Parsing is guarded: a
        /// malformed body is only tracked in App Center, a failed envelope shows its error, and
        /// both paths return null.
        /// </summary>
        public async Task<Models.SRM.PurchaseOrdersList> GetPurchaseOrders(string plant, string currency, string specialCases)
        {
            GetUrl();

            string action;
            action = "Purchasing/Orders/ListOpen?Plants=" + plant + "&Currency="+currency;

            if(!string.IsNullOrEmpty(specialCases))
            {
                action = action + specialCases;
            }
            string uriString = URL + action;
            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                // The body is read before the try block, so a failure to read it is not caught
                // here.
                var stringResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var r = JsonConvert.DeserializeObject<Models.SRM.PurchaseOrdersList>(stringResult);
                    if (r.success == true)
                    {
                        return r;
                    }
                    else
                    {
                        // After the alert, control leaves the try block and reaches the shared
                        // return null below.
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    }
                }
                catch (Exception ex)
                {
                    // A parse failure goes only to App Center; the user sees no message.
                    Crashes.TrackError(ex);
                }
           
                return null;
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches currency rates for a date range whose end is clamped to yesterday. With today as
        /// day D: a start on D or later becomes D-1 to D-1; a start of D-10 with an end of D+3
        /// becomes D-10 to D-1; a start of D-10 with an end of D-2 is sent unchanged.
        /// </summary>
        public async Task<Models.CurrencyConversions> GetCurrenciesConversions(DateTime startDate, DateTime endDate)
        {
            GetUrl();
            // Here action starts with the full base address and is passed straight to GetAsync;
            // there is no separate uriString.
            string action = URL;

            // Only the calendar date is compared, so a start at any time on the current day takes
            // this branch.
            if (startDate.Year == DateTime.Now.Year
           && startDate.Month == DateTime.Now.Month
           && startDate.Day == DateTime.Now.Day)
            {
                var yesterday = DateTime.Now.AddDays(-1);
                action = action + "Sales/Currencies/Rates?FromDate=" + yesterday.ToString("yyyy-MM-dd") + "&ToDate=" + yesterday.ToString("yyyy-MM-dd");
            }
            else if (DateTime.Compare(startDate, DateTime.Now) > 0)
            {
                // Reached for a start on a later day; the whole range collapses to yesterday.
                var yesterday = DateTime.Now.AddDays(-1);
                action = action + "Sales/Currencies/Rates?FromDate=" + yesterday.ToString("yyyy-MM-dd") + "&ToDate=" + yesterday.ToString("yyyy-MM-dd");
            }
            else if (DateTime.Compare(endDate, DateTime.Now) >= 0)
            {
                // The start lies in the past but the end reaches now or later, so only the end is
                // pulled back to yesterday.
                var yesterday = DateTime.Now.AddDays(-1);
                action = action + "Sales/Currencies/Rates?FromDate=" + startDate.ToString("yyyy-MM-dd") + "&ToDate=" + yesterday.ToString("yyyy-MM-dd");
            }
            else
            {
                // Both ends lie before now and are sent as given, formatted as yyyy-MM-dd.
                action = action + "Sales/Currencies/Rates?FromDate=" + startDate.ToString("yyyy-MM-dd") + "&ToDate=" + endDate.ToString("yyyy-MM-dd");
            }

            HttpClient client = GetClient();

            var response = await client.GetAsync(action);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CurrencyConversions>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the definition of workflow id, and returns the typed response or null.
        /// </summary>
        public async Task<Models.WorkflowsResponse> GetWorkFlows(int id)
        {
            GetUrl();

            string action;
            action = "Common/Workflows/List?IdWorkflow=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.WorkflowsResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists holidays. If either fromDate or toDate is missing, the whole of year is used: year
        /// Y gives FromDate=Y-1-1&amp;ToDate=Y-12-31, with month and day unpadded. plants is
        /// optional, and Split is always sent.
        /// </summary>
        public async Task<Models.CalendarResponse> GetCalendar(int? year, string fromDate, string toDate, string plants, bool split)
        {
            GetUrl();
            string action;
            action = "HumanResources/Holidays/List?";

            if (string.IsNullOrEmpty(fromDate) || string.IsNullOrEmpty(toDate))
            {
                action = action + "FromDate=" + year + "-1-1&ToDate=" + year + "-12-31";
            }
            else
            {
                action = action + "FromDate=" + fromDate + "&ToDate=" + toDate;
            }
            if (!string.IsNullOrEmpty(plants))
            {
                action = action + "&Plants=" + plants;
            }

            // A bool formats as True or False, so the query carries Split=True or Split=False.
            action += string.Format("&Split={0}", split);

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CalendarResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists expense reports of employee idEmployee between fromDate and toDate. Returns the
        /// typed list or null.
        /// </summary>
        public async Task<Models.ReportsResponse> GetReports(int idEmployee, string fromDate, string toDate)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/ExpenseReports?FromDate=" + fromDate + "&ToDate=" + toDate + "&IdEmployee=" + idEmployee.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                
                var r = JsonConvert.DeserializeObject<Models.ReportsResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list of languages; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.LanguagesResponse> GetLanguages()
        {
            GetUrl();

            string action;
            action = "Common/Languages/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.LanguagesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists purchasing contacts, adding ?Plants= only when plants is non-empty. Returns the
        /// typed list or null.
        /// </summary>
        public async Task<Models.HRM.SuppliersResponse> GetSuppliers(string plants)
        {
            GetUrl();

            string action;
            action = "Purchasing/Contacts/List";
            if (!string.IsNullOrEmpty(plants))
            {
                action = action + "?Plants=" + plants;
            }

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.HRM.SuppliersResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Requests an export of expense report IdReport in language lang. The envelope is
        /// returned, as with the other exports.
        /// </summary>
        public async Task<GenericResponse> GetExportReport(int IdReport, string lang)
        {
            GetUrl();

            string action;
            action = "Accounting/Employees/ExpenseReports/Export?IdExpenseReport=" + IdReport.ToString()+ "&Lang="+lang;

            string uriString = URL + action;

            HttpClient client = GetClient();
            // The ten-minute timeout applies only to this client instance, because GetClient
            // returns a new one on every call; all other requests keep the default timeout.
            client.Timeout = TimeSpan.FromMinutes(10);

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<GenericResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists sales contacts, adding ?Plants= only when plants is non-empty. Returns the typed
        /// list or null.
        /// </summary>
        public async Task<Models.CostumersResponse> GetCostumers(string plants = null)
        {
            GetUrl();
            string action;
            action = "Sales/Contacts/List";
            if (!string.IsNullOrEmpty(plants))
            {
                action = action + "?Plants=" + plants;
            }
            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CostumersResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists active employees for the current year, optionally filtered by plant and job
        /// description. showError suppresses only the alert for an API-level failure; an HTTP
        /// failure still goes through ReturnErrorCause.
        /// </summary>
        public async Task<Models.EmployeesResponse> GetEmployees(string plant, string jobDescription, bool showError)
        {
            GetUrl();
            // The year comes from the device clock at the time of the call.
            int year = DateTime.Now.Year;
            string action;
            action = "HumanResources/Employees/ListActive?Year=" + year.ToString();
              
            if (!string.IsNullOrEmpty(plant))
            {
                action = action + "&Plants=" + plant;
            }

            if (!string.IsNullOrEmpty(jobDescription))
            {
                // The job-description filter is sent under the parameter name JD.
                action = action + "&JD=" + jobDescription;
            }

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.EmployeesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    if (showError)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    }
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches expense idExpense of employee idUser. The query carries the same fixed FromDate
        /// that GetExpensesOfUser uses as its default.
        /// </summary>
        public async Task<Models.UserExpenses> GetExpense(int idUser, int idExpense)
        {
            GetUrl();
            string action;
            action = "Accounting/Employees/Expenses?FromDate=01-01-2021&IdEmployee=" + idUser.ToString() + "&IdExpense=" + idExpense;
            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.UserExpenses>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                   await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Lists the expenses of employee idEmployee, optionally filtered by currency and bounded
        /// by toDate. Without fromDate it falls back to a fixed earliest date. toDate and
        /// idCurrency are sent only when given.
        /// </summary>
        public async Task<Models.UserExpenses> GetExpensesOfUser(int idEmployee, int? idCurrency = null, string fromDate = null, string toDate = null)
        {
            GetUrl();
            // Both null and empty strings fall back to the default start date.
            if(string.IsNullOrEmpty(fromDate))
                fromDate = "01-01-2021";

            string action;
            action = "Accounting/Employees/Expenses?FromDate=" + fromDate + "&IdEmployee=" + idEmployee.ToString();

            if (!string.IsNullOrEmpty(toDate))
            {
                action = action + "&ToDate=" + toDate; 
            }

            if (idCurrency != null)
            {
                action += string.Format("&IdCurrency={0}", idCurrency);
            }

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.UserExpenses>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the values of enumerated list number, and returns the typed list or null.
        /// </summary>
        public async Task<Models.EnumeratedResponse> GetEnumerated(int number)
        {
            GetUrl();
            string action;
            action = "Common/Enumerated/List?IdEnumerated=" + number.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.EnumeratedResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches all currencies; the endpoint takes no parameters.
        /// </summary>
        public async Task<Models.CurrencysResponse> GetAllCurrencys() // all currencys
        {
            GetUrl();
            string action;
            action = "Common/Currencies/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                
                var r = JsonConvert.DeserializeObject<Models.CurrencysResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches all countries; the endpoint takes no parameters.
        /// </summary>
        public async Task<CountriesResponse> GetAllCountries()
        {
            GetUrl();
            string action;
            action = "Common/Countries/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<CountriesResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the user record for username. Whatever a 2xx body deserializes to is returned
        /// without checking its success flag, so callers must inspect the result themselves.
        /// </summary>
        public async Task<Models.UserLogged> GetInfoUser(string username)
        {
            GetUrl();
            string action;
            action = "Common/Users/List?username=" + username;

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var solution = JsonConvert.DeserializeObject<Models.UserLogged>(await response.Content.ReadAsStringAsync());

                return solution;
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Checks login credentials. Username and password are joined with a colon and URL-encoded
        /// as one Credentials value, so user a with password b&amp;c is sent as a%3ab%26c. As in
        /// GetInfoUser, the envelope's success flag is left for the caller to check.
        /// </summary>
        public async Task<Models.LoginResponse> ValidateUser(string username, string password)
        {
            GetUrl();
            string formattedCredentials = System.Web.HttpUtility.UrlEncode(username + ":" + password);

            string action;
            action = "Common/Users/Authenticate?Credentials=" + formattedCredentials; 

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var solution = JsonConvert.DeserializeObject<Models.LoginResponse>(await response.Content.ReadAsStringAsync());

                return solution;
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list of companies, and returns the typed model or null.
        /// </summary>
        public async Task<Models.CompaniesModel> CompaniesInfo()
        {
            GetUrl();
            string action;
            action = "HumanResources/Companies/List";

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.CompaniesModel>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the photo of sales contact id, and returns the typed photo response or null.
        /// </summary>
        public async Task<Models.PhotoResponse> GetPhotoContacts(int id)
        {
            GetUrl();
            string action;
            action = "Sales/Contacts/Photo?IdContact=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PhotoResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the photo of user id, and returns the typed photo response or null.
        /// </summary>
        public async Task<Models.PhotoResponse> GetPhotoUser(int id)
        {
            GetUrl();
            string action;
            action = "Common/Users/Photo?IdUser=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PhotoResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the photo stored for enumerated value id, and returns the typed photo response
        /// or null.
        /// </summary>
        public async Task<Models.PhotoResponse> GetPhotoDefault(int id)
        {
            GetUrl();
            string action;
            action = "Common/Enumerated/Photo?IdValue=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PhotoResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the photo of employee id. RoundedShape=true is added only when roundedShape is
        /// set; false leaves the parameter out.
        /// </summary>
        public async Task<Models.PhotoResponse> GetPhotoEmployee(int id, bool roundedShape)
        {
            GetUrl();
            string action;
            action = "HumanResources/Employees/Photo?IdEmployee=" + id.ToString();

            if(roundedShape)
            {
                action += "&RoundedShape=true";
            }

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PhotoResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the photo of warehouse article id. The request is the same one
        /// GetArticleMainImage sends.
        /// </summary>
        public async Task<Models.PhotoResponse> GetProductPhoto(int id)
        {
            GetUrl();
            string action;
            action = "Warehouse/Articles/Photo?IdArticle=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PhotoResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches connector image id, and returns the typed photo response or null.
        /// </summary>
        public async Task<Models.PhotoResponse> GetConnectorImage(int id)
        {
            GetUrl();
            string action;
            action = "Common/Connectors/Photo?IdImage=" + id.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PhotoResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches the main image of article idArticle, using the same endpoint and query as
        /// GetProductPhoto.
        /// </summary>
        public async Task<Models.PhotoResponse> GetArticleMainImage(int idArticle)
        {
            GetUrl();
            string action;
            action = "Warehouse/Articles/Photo?IdArticle=" + idArticle.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PhotoResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches an additional article image by idImage, from the sales path rather than the
        /// warehouse path used for the main image.
        /// </summary>
        public async Task<Models.PhotoResponse> GetArticleOtherImage(int idImage)
        {
            GetUrl();
            string action;
            action = "Sales/Articles/Photo?IdImage=" + idImage.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PhotoResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        /// <summary>
        /// Fetches module image idImage, returned in the module-specific image response type rather
        /// than PhotoResponse.
        /// </summary>
        public async Task<Models.PCM.ModuleImageResponse> GetModuleImage(int idImage)
        {
            GetUrl();
            string action;
            action = "Sales/Modules/Image?IdImage=" + idImage.ToString();

            string uriString = URL + action;

            HttpClient client = GetClient();

            var response = await client.GetAsync(uriString);
            if (response.IsSuccessStatusCode == true)
            {
                var r = JsonConvert.DeserializeObject<Models.PCM.ModuleImageResponse>(await response.Content.ReadAsStringAsync());
                if (r.success == true)
                {
                    return r;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, r.error.info, AppResources.Ok);
                    return null;
                }
            }
            else
            {
                await ReturnErrorCause(response);
                return null;
            }
        }

        #endregion
    }
}
