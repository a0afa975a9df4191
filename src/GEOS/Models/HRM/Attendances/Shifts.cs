using System;
using System.Collections.Generic;

namespace GEOS.Models.HRM.Attendances
{
	/// <summary>
	/// Envelope for the shifts list; read Shifts only when success is true.
	/// </summary>
	public class ShiftsResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public Error error { get; set; }
		public List<Shift> Shifts { get; set; }
	}

	/// <summary>
	/// One shift with its start, end and break time for each weekday, as "HH:mm" strings (the
	/// break as "h:mm"). Type 1713 marks a night shift.
	/// </summary>
	public class Shift
	{
		public int Id { get; set; }
		public Type Type { get; set; }
		public String SunStartTime { get; set; }
		public String SunEndTime { get; set; }
		public String SunBreakTime { get; set; }
		public String MonStartTime { get; set; }
		public String MonEndTime { get; set; }
		public String MonBreakTime { get; set; }
		public String TueStartTime { get; set; }
		public String TueEndTime { get; set; }
		public String TueBreakTime { get; set; }
		public String WedStartTime { get; set; }
		public String WedEndTime { get; set; }
		public String WedBreakTime { get; set; }
		public String ThuStartTime { get; set; }
		public String ThuEndTime { get; set; }
		public String ThuBreakTime { get; set; }
		public String FriStartTime { get; set; }
		public String FriEndTime { get; set; }
		public String FriBreakTime { get; set; }
		public String SatStartTime { get; set; }
		public String SatEndTime { get; set; }
		public String SatBreakTime { get; set; }
	}
}
