/*
 * The body for posting a leaves report: the approver, the ids of the leaves to include, the
 * creation date as text, and the creator.
 */
using System;
using System.Collections.Generic;

namespace GEOS.Models.HRM.Leaves
{
	public class LeavesReportToPost
	{
		public int ApproverId { get; set; }
		public List<int> LeavesIdList { get; set; }
		public String CreationDate { get; set; }
		public int CreatorId { get; set; }
	}
}
