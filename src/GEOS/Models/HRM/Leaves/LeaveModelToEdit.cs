/*
 * A leave to send, plus the modification date as text and the id of the modifier.
 */
using System;

namespace GEOS.Models.HRM.Leaves
{
	public class LeaveModelToEdit : LeaveToSendModel
	{
		public String ModificationDate { get; set; }

		public int ModifierId { get; set; }
	}
}
