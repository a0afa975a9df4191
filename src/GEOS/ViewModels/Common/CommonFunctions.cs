using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DevExpress.XamarinForms.Scheduler;
using GEOS.Models;
using GEOS.Models.HRM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.HRM;
using GEOS.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GEOS.ViewModels.Common
{
	public static class CommonFunctions
	{
		#region Methods 
		public static async Task<List<ListActive>> GetChildrens_byJD(APIServices api, string user_JDCode)
		{
			try
			{
				//Validate if string is not empty
				if (string.IsNullOrEmpty(user_JDCode)) { return null; } // Quit the method if user JD is empty

				//Get the id of the user JD
				JobDescriptionListResponse JDList = await api.FetchJobDescriptionList();
				// A null or empty list ends with null, so callers get null both for "no
				// subordinates" and for a failed lookup.
				if (JDList != null && JDList.JobDescriptions.Count > 0)
				{
					// FirstOrDefault is dereferenced directly, so a code missing from the list
					// throws here and lands in the catch, which shows the connection pop-up.
					int idParentJD = JDList.JobDescriptions.FirstOrDefault(j => j.JDCode.Equals(user_JDCode)).Id;

					// Codes are joined with a trailing comma, e.g. "A1,B2,"; the whole string is
					// passed as one filter to GetEmployees.
					string childrenCodes = "";
					//find the JDs that have the parent JD in focus 
					foreach (JobDescription_long jd in JDList.JobDescriptions)
					{
						// Compares by parent Id, so only direct children are collected, not deeper
						// levels.
						if (jd.Parent.Id == idParentJD) { childrenCodes += $"{jd.JDCode}{","}"; }
					}

					//If exists at least one children, bring the employees with those JDs
					if (!string.IsNullOrEmpty(childrenCodes))
					{
						EmployeesResponse colabs = await api.GetEmployees(string.Empty, childrenCodes, true);
						if (colabs != null && colabs.ListActive.Count > 0) { return colabs.ListActive; } //Has childrens
					}
				}

				return null;//Has no childrens
			}
			catch (Exception ex)
			{
				// Any failure, including a missing code, is reported as a connection problem and
				// then logged to App Center.
				PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);

				BaseViewModel baseModel = new BaseViewModel();

				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await baseModel.SendDataToAppCenter());
				return null;//Has no childrens
			}
		}

		/// <summary>
		/// Returns the first active employee holding the parent job description of the given code,
		/// or null.
		/// </summary>
		public static async Task<ListActive> GetFather_byChildJD(APIServices api, string child_JDCode)
		{
			try
			{
				//Validate if string is not empty
				if (string.IsNullOrEmpty(child_JDCode)) { return null; } // Quit the method if user JD is empty

				//Get the id of the user JD
				JobDescriptionListResponse JDList = await api.FetchJobDescriptionList();
				if (JDList != null && JDList.JobDescriptions.Count > 0)
				{
					var childJD = JDList.JobDescriptions.FirstOrDefault(j => j.JDCode.Equals(child_JDCode)); //Guery the value of the child JD
					if (childJD != null)
					{
						// Assumes the child has a parent whose Id is in the list; otherwise the
						// dereference throws and the catch handles it.
						var fatherJD = JDList.JobDescriptions.FirstOrDefault(j => j.Id == childJD.Parent.Id).JDCode; //Get the father from the child JD

						//Bring the employee with father JD
						EmployeesResponse coleb = await api.GetEmployees(string.Empty, fatherJD, true);
						if (coleb != null && coleb.ListActive.Count > 0)
						{
							// Several employees can share the parent code; only the first returned
							// one is used.
							return coleb.ListActive.FirstOrDefault(); //Return the first employee with the father JD
						}
					}
				}

				return null;//Has no childrens
			}
			catch (Exception ex)
			{
				PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);

				BaseViewModel baseModel = new BaseViewModel();

				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await baseModel.SendDataToAppCenter());
				return null;//Has no childrens
			}
		}

		/// <summary>
		/// Check if the file exists by sending a get to the url. If the status shows that the file wasn't found (with a GenericResponse name),
		/// then will show an alert with the notification, if not, will exit the method
		/// </summary>
		/// <param name="api">API instance</param>
		/// <param name="url">Complete Url of the file to search</param>
		/// <returns></returns>
		public static async Task CheckIfPDFNotExist(APIServices api, string url)
		{
			try
			{
				// The URL is requested with the shared API client, and the body is read whatever
				// the status code.
				HttpResponseMessage getInfo = await api.GetClient().GetAsync(url);
				string apiResponseJSON = await getInfo.Content.ReadAsStringAsync();
				if (apiResponseJSON.StartsWith("%PDF", StringComparison.Ordinal)) { return; } // The file exists
				GenericResponse dataResponse = JsonConvert.DeserializeObject<GenericResponse>(apiResponseJSON);
				// Only an error code of 500 in the body triggers the alert; a body with no error
				// object throws and shows the connection pop-up.
				if (dataResponse.error.code == 500)
				{
					await Application.Current.MainPage.DisplayAlert(string.Empty, AppResources.PDFNotExist, AppResources.Ok);
				}
			}
			catch (Exception ex)
			{
				PopUpNoConnection popup = new PopUpNoConnection(null, null, ex);
				await PopupNavigation.Instance.PushAsync(popup);//Shows popup if has a error

				BaseViewModel baseModel = new BaseViewModel();
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, await baseModel.SendDataToAppCenter());
			}
		}
		#endregion
	}
}
