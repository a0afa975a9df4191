using System;
using GEOS.Models.HRM.Leaves;

namespace GEOS.Models.HRM.Attendances
{
	/// <summary>
	/// One attendance record as the server lists it. Dates are "yyyy-MM-dd" and times "HH:mm",
	/// kept as strings.
	/// </summary>
	public class Attendance
	{
		public int Id { get; set; }
		public String CheckInDate { get; set; }
		public String CheckInTime { get; set; }
		public String CheckOutDate { get; set; }
		public String CheckOutTime { get; set; }
		public Type Type { get; set; }
		public Status Status { get; set; }
		public ShiftClass Shift { get; set; }
		public bool IsRegisteredManually { get; set; }
		public CreatorInfo Creator { get; set; }
		public LocationCoordinates Location { get; set; }
		public ReporterInfo Reporter { get; set; }
	}
}
