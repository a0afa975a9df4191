/*
 * Lists a module's attachments and, when one is tapped, asks the user to confirm, then downloads
 * it and opens it as a PDF inside the app. The constructor binds the list to the grid and keeps
 * the same list, so a tap can be matched to its attachment by Id. The download runs from the
 * confirm callback with a loading indicator, which the finally block hides. Failures are shown in
 * a popup and reported to crash tracking.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using Microsoft.AppCenter.Crashes;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GEOS.Views.PCM.Modules.Modules_Drawer_Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class View_Module_Attachments : ContentView
	{
		private APIServices api;
		private readonly List<AttachmentModule> DocumentAttachments;

		public View_Module_Attachments(List<AttachmentModule> attachments)
		{
			api = new APIServices();
			InitializeComponent();

			grid_attachments.ItemsSource = attachments;

			DocumentAttachments = attachments;
		}

		private void OpenPDF_Tapped(object sender, EventArgs e)
		{
			AttachmentModule selectedDocument = null;

			// The tap parameter carries the attachment Id. Both sides are compared as strings, so
			// an Id of 42 matches a parameter of 42 or "42".
			var attachmentId = ((TappedEventArgs)e).Parameter;

			foreach (var document in DocumentAttachments)
			{
				if (string.Equals(document.Id.ToString(), attachmentId.ToString()))
				{
					selectedDocument = document;
					break;
				}
			}

			if (selectedDocument != null)
			{
				var questionconfig = new ConfirmConfig
				{
					Message = AppResources.OpenConnDocument + ": " +selectedDocument.FileName+" ?",
					OkText = AppResources.Yes,
					CancelText = AppResources.No,
					OnAction = async (confirmed) =>
					{
						// The download starts only when the user picks Yes; No just closes the
						// dialog.
						if (confirmed)
						{
							await OpenPDF(selectedDocument);
						}
					}
				};
				UserDialogs.Instance.Confirm(questionconfig);
			}
			else
			{
				Application.Current.MainPage.DisplayAlert(AppResources.Error, "An error has occurred while trying to find the document, please contact support.", AppResources.Ok);
			}
		}

		private async Task OpenPDF(AttachmentModule document)
		{
			try
			{
				UserDialogs.Instance.ShowLoading(AppResources.Loading);
				var httpClient = api.GetClient();
				var url = api.GetURLString()+string.Format("Sales/Modules/Attachment?IdAttachment={0}", document.Id);
				// The response is copied into memory before saving, so SaveAndView gets the full
				// content from one stream.
				var teste = await httpClient.GetStreamAsync(url);

				if (teste.CanRead)
				{
					using (var memoryStream = new System.IO.MemoryStream())
					{
						await teste.CopyToAsync(memoryStream);

						await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(document.FileName, "application/pdf", memoryStream, PDFOpenContext.InApp);
					}
				}
				else
				{
					await Application.Current.MainPage.DisplayAlert(AppResources.Error, "Some error occurred while trying open pdf, please contact support.", AppResources.Ok);
				}

			}
			catch (Exception ex)
			{
				// Any failure lands here, including a network error from GetStreamAsync or a
				// failed save.
				PopUpNoConnection popUpNoConnection = new PopUpNoConnection(null, null, ex);
				await PopupNavigation.Instance.PushAsync(popUpNoConnection);
				Crashes.TrackError(ex);
			}
            finally {
				UserDialogs.Instance.HideLoading();
			}

		}
	}
}
