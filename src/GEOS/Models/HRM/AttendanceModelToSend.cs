using System;

namespace GEOS.Models.HRM
{
	/// <summary>
	/// Attendance sent as form fields: the creation pair on a new one, the modification pair on
	/// an edit. Latitude and Longitude go only when set.
	/// </summary>
	public class AttendanceModelToSend
	{
		public String CheckInDate { get; set; }
		public String CheckInTime { get; set; }
		public String CheckOutDate { get; set; }
		public String CheckOutTime { get; set; }
		public int TypeId { get; set; }
		public int ShiftId { get; set; }
		public String CreationDate { get; set; }
		public int CreatorId { get; set; }
		public String ModificationDate { get; set; }
		public int ModifierId { get; set; }
		public String Latitude { get; set; }
		public String Longitude { get; set; }
	}
}
