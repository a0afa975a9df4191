/*
 * Module templates: a response list of TemplateInfo with success flag, company, terms and error.
 * Each template has a name and description with their string maps, a type, an HTML colour and an
 * in-use flag.
 */
using System;
using System.Collections.Generic;

namespace GEOS.Models.PCM
{
	public class ModulesTemplatesResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public List<TemplateInfo> Templates { get; set; }
		public Error error { get; set; }
	}

	public class TemplateInfo
	{
		/// <summary>
		/// The key is named IdTemplate rather than Id.
		/// </summary>
		public int IdTemplate { get; set; }
		public String Name { get; set; }
		public Dictionary<String, String> NameI18N { get; set; }
		public String Description { get; set; }
		public Dictionary<String, String> DescriptionI18N { get; set; }
		public Type Type { get; set; }
		/// <summary>
		/// HtmlColor is text; it must be parsed before it can be used as a colour.
		/// </summary>
		public String HtmlColor { get; set; }
		public Boolean InUse { get; set; }
	}
}
