using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace GEOS.Models
{
	public class Creator
	{
		public string Name { get; set; }
		public string Platform { get; set; }
	}

	/// <summary>
	/// One expense record. Date, Time, CreationDate and ModificationDate are kept as strings, so
	/// any parsing or formatting happens outside this class.
	/// </summary>
	public class Expense
	{
		public int Id { get; set; }
		public string Date { get; set; }
		public string Time { get; set; }
		
		public Employee Employee { get; set; }
		
		public Type Type { get; set; }
		public Category Category { get; set; }
		
		public string Summary { get; set; }
		/// <summary>
		/// Amount and Tip are separate values; nothing here adds them together.
		/// </summary>
		public double Amount { get; set; }
		public double Tip { get; set; }
		
		public Currency Currency { get; set; }
		public PaymentMethod PaymentMethod { get; set; }

		public string Remarks { get; set; }

		/// <summary>
		/// The lists can be null when the payload omits them; check before enumerating.
		/// </summary>
		public List<Attachment> Attachments { get; set; }
		public List<Attendee> Attendees { get; set; }
		public Locatiion Location { get; set; }
		
		public string CreationDate { get; set; }
		public Creator Creator { get; set; }
		public string ModificationDate { get; set; }
		public string Modifier { get; set; }
		public Status Status { get; set; }
		public LinkedReport LinkedReport { get; set; }
	}
}
