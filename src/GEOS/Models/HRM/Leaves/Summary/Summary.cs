/*
 * The leave balance summary. LeavesSummaryResponse lists one LeavesSummary per employee, each with
 * its leave types. Each type has a backlog entry, a regular entry and any number of additional
 * entries, each given as days and hours text. LeaveSummaryToDisplay reshapes one type into left
 * and right column lists plus total, enjoyed, enjoying and remaining text, with a colour for the
 * remaining value.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models.HRM.Leaves.Summary
{
	public class LeavesSummaryResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public Error error { get; set; }
		public List<LeavesSummary> Leaves { get; set; }
	}

	/// <summary>
	/// Types holds the leave types summarised for this employee.
	/// </summary>
	public class LeavesSummary
	{
		public Employee Employee { get; set; }
		public List<LeaveSummaryTypes> Types { get; set; }
	}

	/// <summary>
	/// Backlog and Regular are single entries, while Additional is a list that may hold several
	/// entries.
	/// </summary>
	public class LeaveSummaryTypes
	{
		public String Name { get; set; }
		public LeaveSummaryInfo Backlog { get; set; }
		public LeaveSummaryInfo Regular { get; set; }
		public List<LeaveSummaryInfo> Additional { get; set; }
	}

	/// <summary>
	/// Days and Hours are text, so any sums need parsing.
	/// </summary>
	public class LeaveSummaryInfo
	{
		public String Name { get; set; }
		public String Days { get; set; }
		public String Hours { get; set; }
	}

	/// <summary>
	/// The two column lists split the entries for a two-column layout. RemainingColor is a
	/// Xamarin.Forms colour, not a System.Drawing one.
	/// </summary>
	public class LeaveSummaryToDisplay
	{
		public String Title { get; set; }
		public String TypeHtmlColor { get; set; }
		public List<LeaveSummaryInfoToDisplay> LeftColumn_SummaryInfo { get; set; }
		public List<LeaveSummaryInfoToDisplay> RightColumn_SummaryInfo { get; set; }
		public String Total { get; set; }
		public String Enjoyed { get; set; }
		public String Enjoying { get; set; }
		public String Remaining { get; set; }
		public Color RemainingColor { get; set; }
	}

	/// <summary>
	/// Holds the total time, days and hours of one entry as separate strings.
	/// </summary>
	public class LeaveSummaryInfoToDisplay
	{
		public String Type { get; set; }
		public String TotalTime { get; set; }
		public String TotalDays { get; set; }
		public String TotalHours { get; set; }
	}
}
