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

	/// <summary>
	/// The employee an expense or report belongs to; the app reads none of its fields.
	/// </summary>
	public class Employee
	{
	}

	/// <summary>
	/// A file attached to an expense, a job or a box. Type.Id 1570 marks a receipt photo.
	/// </summary>
	public class Attachment
	{
		public int Id { get; set; }
		public string FileName { get; set; }
		public Type Type { get; set; }
	}

	/// <summary>
	/// Where an expense was made, as the server returns it.
	/// </summary>
	public class Locatiion
	{
		public string Address { get; set; }
		public string City { get; set; }
		public Countri Country { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	/// <summary>
	/// Where an expense was made, as the app sends it.
	/// </summary>
	public class Locationii
	{
		public string Address { get; set; }
		public string City { get; set; }
		public int CountryId { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	/// <summary>
	/// The report an expense is in; an expense whose report has Status.Id 39 or 21 is locked.
	/// </summary>
	public class LinkedReport
	{
		public Status Status { get; set; }
	}

	/// <summary>
	/// The person behind an attendee of an expense. Photo is the employee's picture file name.
	/// </summary>
	public class Person
	{
		public int Id { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Photo { get; set; }
	}
}
