using System;

namespace GEOS.Models.HRM.Leaves
{
	/// <summary>
	/// One leave as the server lists it. Dates are "yyyy-MM-dd" and times "HH:mm", kept as
	/// strings; Attachment is the attached file's name, empty when there is none.
	/// </summary>
	public class Leave
	{
		public int Id { get; set; }
		public String StartDate { get; set; }
		public String StartTime { get; set; }
		public String EndDate { get; set; }
		public String EndTime { get; set; }
		public bool AllDayEvent { get; set; }
		public Type Type { get; set; }
		public Status Status { get; set; }
		public ShiftClass Shift { get; set; }
		public String Remarks { get; set; }
		public String Attachment { get; set; }
		public CreatorInfo Creator { get; set; }
	}
}
