/*
 * Shows a connector's attachments in a grid and opens one after the user confirms. A tap passes an
 * id, which is matched against the attachment list. A document with id 0 and type name WINTESTEM
 * starts a zip download of the connector's visual aids, but only once storage-write permission is
 * granted. Any other document is fetched as a stream and opened in the app as a PDF. Both download
 * paths show a loading overlay, report exceptions in a popup and to crash tracking, and hide the
 * overlay in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.IO;
using GEOS.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Crashes;
using GEOS.Resources;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using GEOS.Models.CCM;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace GEOS.Views.CCM.Drawer_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_ConnectorAttachments : ContentView
    {
		APIServices api;
		string Reference;
		int IDConnector;
		/// <summary>
		/// Holds the same list the grid displays, so every item the user can tap should be found
		/// here when the tap is resolved.
		/// </summary>
		readonly List<Document> DocumentAttachments;

		public View_ConnectorAttachments (List<Document> attachments, string connReference, int IdConnector)
		{
			api = new APIServices();
			InitializeComponent ();
			Reference = connReference;
			IDConnector = IdConnector;
			grid_attachments.ItemsSource = attachments;
			DocumentAttachments = attachments;
		}

		void OpenDocument_Tapped(System.Object sender, System.EventArgs e)
		{
			Document selectedDocument = null;
			var IdParameter = ((TappedEventArgs)e).Parameter;
            foreach (var doc in DocumentAttachments)
            {
                // Compares ids as strings because the tap parameter arrives as an untyped object;
                // for example, parameter "12" matches the document whose Id is 12. The first match
                // wins.
                if (string.Equals(doc.Id.ToString(),IdParameter.ToString()))
				{
					selectedDocument = doc;
					break;
                }
            }

            if (selectedDocument != null)
			{
                // Id 0 with type WINTESTEM marks the bundled zip entry rather than a stored
                // attachment, so it is downloaded by connector id instead of by attachment id.
                if (selectedDocument.Id == 0 && selectedDocument.Type.Name.Equals("WINTESTEM"))
				{
					UserDialogs.Instance.Confirm(new ConfirmConfig()
					{
						Message = AppResources.DownloadFile + ": " + Reference + ".zip?",
						OkText = AppResources.Yes,
						CancelText = AppResources.No,
						OnAction = async (confirmed) =>
						{
							if (confirmed)
							{
								await CheckPermissions();
							}
						}
					});
				}
				else
				{
					UserDialogs.Instance.Confirm(new ConfirmConfig()
					{
						Message = AppResources.OpenConnDocument + ": " + selectedDocument.Name + " ?",
						OkText = AppResources.Yes,
						CancelText = AppResources.No,
						OnAction = async (confirmed) =>
						{
							if (confirmed)
							{
								await OpenPDF(selectedDocument);
							}
						}
					});
				}
			} else {
				// Reached when no attachment's id matches the tap parameter.
				Application.Current.MainPage.DisplayAlert(AppResources.Error, "An error has occurred while trying to find the document, please contact support.", AppResources.Ok);
			}
		}

		async System.Threading.Tasks.Task OpenPDF(Document document)
		{
			try
			{
				UserDialogs.Instance.ShowLoading(AppResources.Loading);

				var httpClient = api.GetClient();
				string url = api.GetURLString() + $"Common/Connectors/Attachment?IdAttachment={document.Id}";

				var contentStream = await httpClient.GetStreamAsync(url);

				if (contentStream.CanRead)
				{
					using (MemoryStream memReader = new MemoryStream())
					{
						// Copies the whole response into memory before it is handed to the
						// save-and-view plugin; the memory stream is disposed only after
						// SaveAndView has completed.
						await contentStream.CopyToAsync(memReader);
						await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(document.Name, "application/pdf", memReader, PDFOpenContext.InApp);
					}
				}
				else
				{
					await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Some error occurred while trying open pdf, please contact support.", AppResources.Ok);
				}
			}
			catch (Exception e)
			{
				var popup = new PopUpNoConnection(null, null, e);
				await PopupNavigation.Instance.PushAsync(popup);
				Crashes.TrackError(e);
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
			}
		}

		public async System.Threading.Tasks.Task CheckPermissions()
		{
			var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
			if (status.Equals(PermissionStatus.Granted))
			{
				await SaveAttachmentZip();
			}
			else
			{
				var grantStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
				if (grantStatus.Equals(PermissionStatus.Granted))
				{
					// After a grant, the method calls itself so the status check runs again and
					// leads to SaveAttachmentZip. If the request is refused, nothing further
					// happens and no message is shown.
					await CheckPermissions();
				}
			}
		}

		public async System.Threading.Tasks.Task SaveAttachmentZip()
		{
			UserDialogs.Instance.ShowLoading(AppResources.Loading);
			await System.Threading.Tasks.Task.Delay(50);

			var httpClient = api.GetClient();
			string url = api.GetURLString() + "Common/Connectors/wttvisualaids?IdConnector=" + IDConnector.ToString();
			httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

			try
			{
				var response = await httpClient.GetAsync(url);
				// Only a successful response with a zip media type is saved. A successful response
				// of any other type matches neither branch, so the user sees no message.
				if (response.IsSuccessStatusCode && response.Content.Headers.ContentType.MediaType.Equals("application/zip"))
				{
					var byteArray = await response.Content.ReadAsByteArrayAsync();
					// The file name is the connector reference plus ".zip"; for example, reference
					// "ABC" gives "ABC.zip", matching the name shown in the confirmation.
					DependencyService.Get<IMediaService>().SaveDocumentsFromByte(byteArray, Reference + ".zip");
					await Application.Current.MainPage.DisplayAlert(AppResources.Success, AppResources.FileSuccessDownloaded, AppResources.Ok);
				}
				else if(!response.IsSuccessStatusCode)
				{
					// Any non-success status is passed to the service so it can report the cause.
					await api.ReturnErrorCause(response);
				}
			}
			catch (Exception e)
			{
				var popup = new PopUpNoConnection(null, null, e);
				await PopupNavigation.Instance.PushAsync(popup);
				Crashes.TrackError(e);
			}
			finally
			{
				await System.Threading.Tasks.Task.Delay(50);
				UserDialogs.Instance.HideLoading();
			}
		}
	}
}
