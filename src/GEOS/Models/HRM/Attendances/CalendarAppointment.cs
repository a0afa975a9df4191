using System;

namespace GEOS.Models.HRM.Attendances
{
	/// <summary>
	/// One entry of the month calendar. LabelId picks its colour among the
	/// CalendarAppointmentType items; Id is the day it stands for, "yyyy-MM-dd".
	/// </summary>
	public class CalendarAppointment
	{
		public String Id { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public String Subject { get; set; }
		public int LabelId { get; set; }
	}
}
