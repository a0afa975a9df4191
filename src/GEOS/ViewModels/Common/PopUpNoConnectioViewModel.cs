/*
 * A popup view model that shows a connection or exception message, with an icon, an optional error
 * detail section and a height that follows what is shown. The constructor only schedules its setup
 * on the main thread. That setup loads the employee id, decides whether the hidden content is
 * visible and sets the message, icon and starting height. SeeMoreClicked flips
 * ErrorSectionVisible, and that setter recalculates PopUpHeight each time it is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GEOS.Resources;
using Xamarin.Forms;

namespace GEOS.ViewModels.Common
{
	public class PopUpNoConnectioViewModel : BaseViewModel
	{
		private static readonly List<int> PermissionToHiddenContent = new List<int> { 2549, 1252, 2195, 1253, 5608, 3712, 3785 };
		private int _popUpHeight;
		private bool _hideContentVisible;
		private string _messageToShow;
		private bool _errorSectionVisible;
		private Command seeMoreClicked;
		private string _exceptionMessage;
		private string _iconToShow;

		public PopUpNoConnectioViewModel(string messageReceived, string icon, Exception exception)
		{
			// The constructor returns before this block runs, so the properties keep their
			// defaults until GetIDEmployee completes and SetProperty raises the change
			// notifications.
			Device.BeginInvokeOnMainThread(async () =>//Ensure this task runs on Main thread
			{
				await GetIDEmployee();
				HideContenVisible = PermissionToHiddenContent.Contains(IDEmployee);
				PopUpHeight = HideContenVisible ? 330 : 305;
				if (exception != null)
				{
					ExceptionMessage = exception.Message;
				}
                else { ExceptionMessage = "Exception message is empty..."; }

				IconToShow = string.IsNullOrEmpty(icon) ? "ic_noConnection.png" : icon;
				// A custom icon replaces the height chosen above, whatever HideContenVisible is.
				if (!string.IsNullOrEmpty(icon)) { PopUpHeight = 390; }

				MessageToShow = string.IsNullOrEmpty(messageReceived) ? AppResources.PopConnection_CheckConnection : messageReceived;
			});
		}

		private void PerformSeeMoreClicked()
		{
			ErrorSectionVisible = !ErrorSectionVisible;
		}

		public int PopUpHeight
		{
			get { return _popUpHeight; }
			set { SetProperty(ref _popUpHeight, value); }
		}

		public bool HideContenVisible
		{
			get { return _hideContentVisible; }
			set { SetProperty(ref _hideContentVisible, value); }
		}

		public string MessageToShow
		{
			get { return _messageToShow; }
			set { SetProperty(ref _messageToShow, value); }
		}

		public bool ErrorSectionVisible
		{
			get { return _errorSectionVisible; }
			set
			{
				SetProperty(ref _errorSectionVisible, value);

				if (value)
				{
					PopUpHeight = 475;
					return;
				}

				// When the section closes, the default icon gives 330 and any other icon gives
				// 390. For example, the default icon without hidden content opens at 305 but comes
				// back at 330 after two toggles.
				if (IconToShow.Equals("ic_noConnection.png"))
				{
					PopUpHeight = 330;
					return;
				}

				PopUpHeight = 390;
			}
		}

		public ICommand SeeMoreClicked => seeMoreClicked ??= new Command(PerformSeeMoreClicked);

		public string ExceptionMessage
		{
			get { return _exceptionMessage; }
			set { SetProperty(ref _exceptionMessage, value); }
		}

		public string IconToShow
		{
			get { return _iconToShow; }
			set { SetProperty(ref _iconToShow, value); }
		}
	}
}
