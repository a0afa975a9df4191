/*
 * A kind of calendar entry, with a numeric id, a caption and a Xamarin.Forms colour to draw it.
 */
using System;
using Xamarin.Forms;

namespace GEOS.Models.HRM.Attendances
{
	public class CalendarAppointmentType
	{
		public int Id { get; set; }
		public String Caption { get; set; }
		public Color Color { get; set; }
	}
}
