/*
 * Detections as returned: a response list of DetectionClass with success flag, company, terms and
 * error. Each detection has its group, links, attachments and images, plus maps of names and
 * descriptions. Translated text, a price and a main ImageSource sit beside the raw fields for
 * display.
 */
using DevExpress.XamarinForms.Charts.Native;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models.PCM
{
	public class DetectionsResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public List<DetectionClass> Detections { get; set; }
		public Error error { get; set; }
	}

	/// <summary>
	/// Id is the only numeric key; names and abbreviation are text.
	/// </summary>
	public class DetectionClass
	{
		public int Id { get; set; }
		public String Name { get; set; }
		/// <summary>
		/// NameI18N maps string keys to name strings; DescriptionI18N does the same for
		/// descriptions.
		/// </summary>
		public Dictionary<String, String> NameI18N { get; set; }
		public String Description { get; set; }
		public Dictionary<String, String> DescriptionI18N { get; set; }
		public String Abbreviation { get; set; }
		public String Type { get; set; }
		public GroupDetections Group { get; set; }
		public List<LinkClassModule> Links { get; set; }
		public List<AttachmentModule> Attachments { get; set; }
		public List<ImageModule> Images { get; set; }
		/// <summary>
		/// Status, ShareWithCustomer, the sale quantities and IsSparePartOnly are all strings, so
		/// callers must parse them before comparing or counting.
		/// </summary>
		public String Status { get; set; }
		public String ShareWithCustomer { get; set; }
		public String MinQtyForSale { get; set; }
		public String MaxQtyForSale { get; set; }
		public String IsSparePartOnly { get; set; }

		/// <summary>
		/// These display fields are plain strings set apart from the raw ones; nothing here fills
		/// them in.
		/// </summary>
		public String NameTranslated { get; set; }
		public String GroupTranslated { get; set; }
		public String DescriptionTranslated { get; set; }
		public String Price { get; set; }

		public ImageSource MainImageToDisplay { get; set; }
	}

	public class GroupDetections
	{
		public int Id { get; set; }
		public String Name { get; set; }
		public Dictionary<String, String> NameI18N { get; set; }
		/// <summary>
		/// Order is an int, presumably for sorting groups.
		/// </summary>
		public int Order { get; set; }
	}
}
