using System;
using System.Collections.Generic;

namespace GEOS.Models.HRM.Attendances
{
	/// <summary>
	/// Body sent to create an attendances report for the listed attendance ids; CreationDate goes
	/// as a string.
	/// </summary>
	public class AttendancesReportBody_toSend
	{
		public int ApproverId { get; set; }
		public List<int> AttendanceIdList { get; set; }
		public String CreationDate { get; set; }
		public int CreatorId { get; set; }
	}
}
