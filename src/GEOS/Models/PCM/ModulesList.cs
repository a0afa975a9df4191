/*
 * The module catalogue: a response list of ModuleClass with success flag, company, terms and
 * error. Each module carries a code, template, names, description maps and five supported-item
 * lists. It also has links, attachments, images and status, plus display fields for translated
 * text, main image and price. The small helper types are id-and-name or name-and-URL pairs.
 */
using GEOS.Views.CCM.Drawer_Views;
using SignaturePad;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models.PCM
{
	public class ModulesListResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public Error error { get; set; }
		public List<ModuleClass> Modules { get; set; }
	}

	/// <summary>
	/// Code and Abbreviation are text identifiers next to the numeric Id.
	/// </summary>
	public class ModuleClass
	{
		public int Id { get; set; }
		public string Code { get; set; }
		/// <summary>
		/// Template is a nested id and name record; TemplateTranslated below is a separate string.
		/// </summary>
		public TemplateModule Template { get; set; }
		public string Name { get; set; }
		public Dictionary<String, String> NameI18N { get; set; }
		public string Abbreviation { get; set; }
		public string Description { get; set; }
		public Dictionary<String, String> DescriptionI18N { get; set; }
		/// <summary>
		/// The supported ways, detections, options, spare parts and families all use
		/// SupportedClassModule, which holds a name and a group.
		/// </summary>
		public List<SupportedClassModule> SupportedWays { get; set; }
		public List<SupportedClassModule> SupportedDetections { get; set; }
		public List<SupportedClassModule> SupportedOptions { get; set; }
		public List<SupportedClassModule> SupportedSpareParts { get; set; }
		public List<SupportedClassModule> SupportedFamilies { get; set; }
		public List<LinkClassModule> Links { get; set; }
		public List<AttachmentModule> Attachments { get; set; }
		public List<ImageModule> Images { get; set; }
		public string Status { get; set; }

		/// <summary>
		/// These display fields are plain strings and an ImageSource, kept apart from the raw
		/// fields; nothing here fills them in.
		/// </summary>
		public string NameTranslated { get; set; }
		public string DescriptionTranslated { get; set; }
		public string TemplateTranslated { get; set; }
		public ImageSource MainImageToDisplay { get; set; }
		public String PriceToDisplay { get; set; }
	}

	/// <summary>
	/// Group carries the id and name that supported entries can be grouped by.
	/// </summary>
	public class SupportedClassModule
	{
		public string Name { get; set; }
		public GroupClassSupportedModules Group { get; set; }
	}

	public class GroupClassSupportedModules
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}

	/// <summary>
	/// Holds a link's name and its Url as text.
	/// </summary>
	public class LinkClassModule
	{
		public string Name { get; set; }
		public string Url { get; set; }
	}

	public class TemplateModule
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}
}
