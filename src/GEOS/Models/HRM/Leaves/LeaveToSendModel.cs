using System;

namespace GEOS.Models.HRM.Leaves
{
	/// <summary>
	/// Leave sent as form fields. FilePath and FileName name the file sent as the attachment;
	/// both stay null when there is none.
	/// </summary>
	public class LeaveToSendModel
	{
		public String StartDate { get; set; }
		public String StartTime { get; set; }
		public String EndDate { get; set; }
		public String EndTime { get; set; }
		public int TypeId { get; set; }
		public int ShiftId { get; set; }
		public String Remarks { get; set; }
		public String CreationDate { get; set; }
		public int CreatorId { get; set; }
		public String FilePath { get; set; }
		public String FileName { get; set; }
	}
}
