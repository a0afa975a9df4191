/*
 * Attendance data for the HR screens. AttendancesResponse is the result envelope: a success flag,
 * company, terms and an error, plus the list of Attendance records. AttendanceToDisplay is the
 * flat row a list binds to, with nearly every value already formatted as text. Only its IsSelected
 * property raises PropertyChanged. LocationCoordinates and ReporterInfo are small holders for a
 * position and a reporting platform.
 */
using System;
using System.Collections.Generic;

namespace GEOS.Models.HRM.Attendances
{
	/// <summary>
	/// The Attendance list sits next to the success flag and error, so callers read success or
	/// error before using the list.
	/// </summary>
	public class AttendancesResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public Error error { get; set; }
		public  List<Attendance> Attendance { get; set; }
	}

	/// <summary>
	/// Colours, names, times, dates and total hours are all held as strings, so the row can be
	/// shown without further formatting; any date or time arithmetic must parse them first.
	/// </summary>
	public class AttendanceToDisplay : System.ComponentModel.INotifyPropertyChanged
	{
		#region Properties
		public int Id { get; set; }
		public int StatusId { get; set; }
		public String StatusColor { get; set; }
		public String StatusName { get; set; }
		public String TypeColor { get; set; }
		public String TypeName { get; set; }
		public String TimeCheckIn { get; set; }
		public String TimeCheckOut { get; set; }
		public String OriginalDate { get; set; }
		public String Date { get; set; }
		public String TotalHours { get; set; }
		public bool IsRegisteredManually { get; set; }
		public int CreatorID { get; set; }
		#endregion

		#region Binding Properties
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills in the calling member's name when no argument is passed.
		/// IsSelected passes its name explicitly, so the event carries "IsSelected" either way.
		/// </summary>
		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		private bool isSelected;
		/// <summary>
		/// IsSelected is the only property here that notifies. A bound view sees other properties
		/// only as they were when it first read them.
		/// </summary>
		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				NotifyPropertyChanged("IsSelected");
			}
		}
		#endregion


		public bool PermissionToCheck { get; set; }
		public bool HaveLocation { get; set; }
		public String PlatformReported_Source { get; set; }

		/// <summary>
		/// One line for the day popup: type, check-in and check-out times and the hours worked.
		/// </summary>
		public String AttendanceString => $"{TypeName}: {TimeCheckIn} - {TimeCheckOut} ({TotalHours})";
	}

	/// <summary>
	/// The latitude and longitude are two plain doubles, with no range check on either.
	/// </summary>
	public class LocationCoordinates
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class ReporterInfo
	{
		public String Platform { get; set; }
	}
}
