/*
 * One day of budget control. It holds the date both as text and as a DateTime. The budget is text,
 * while the expenses total and the balance are each held as text and as a float. The balance
 * colour is a System.Drawing colour.
 */
using System;
using System.Drawing;

namespace GEOS.Models.HRM
{
	public class DayControlBudget
	{
		public String Date { get; set; }
		public DateTime OriginalDate { get; set; }
		public String Budget { get; set; }
		public String TotalExpenses_string { get; set; }
		public float TotalExpenses_float { get; set; }
		public String Balance_string { get; set; }
		public float Balance_float { get; set; }
		/// <summary>
		/// This is System.Drawing.Color, per the using above, and not the Xamarin.Forms Color used
		/// by other models.
		/// </summary>
		public Color BalanceColor { get; set; }
    }
}
