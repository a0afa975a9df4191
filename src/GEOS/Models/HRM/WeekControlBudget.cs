/*
 * One week of budget control, with System.Drawing's colour for the balance. Budget, spent total
 * and balance are each kept as text and as a float; the week number is kept as an int and as text.
 */
using System;
using System.Drawing;

namespace GEOS.Models.HRM
{
	public class WeekControlBudget
	{
		/// <summary>
		/// The int is for ordering and lookup, and WeekNumberString is its display form; both are
		/// set separately.
		/// </summary>
		public int WeekNumber { get; set; }
		public String WeekNumberString { get; set; }
		public String WeekBudget_string { get; set; }
		public float WeekBudget_float { get; set; }
		public String WeekTotalExpenses_string { get; set; }
		public float WeekTotalExpenses_float { get; set; }
		public String WeekBalance_string { get; set; }
		public float WeekBalance_float { get; set; }
		public Color BalanceColor { get; set; }
	}
}
