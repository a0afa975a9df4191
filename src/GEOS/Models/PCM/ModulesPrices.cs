/*
 * Sale prices for modules: the response lists ModuleSalePrice entries. Each pairs a module's id,
 * reference, template name and name with its list of prices.
 */
using System.Collections.Generic;

namespace GEOS.Models.PCM
{
	public class ModulesPricesResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public List<ModuleSalePrice> SalePrices { get; set; }
		public Error error { get; set; }
	}

	public class ModuleSalePrice
	{
		/// <summary>
		/// Template is plain text here, unlike the nested TemplateModule record in ModuleClass.
		/// </summary>
		public ModuleToPrice Module { get; set; }
		public List<Price> Prices { get; set; }
	}

	public class ModuleToPrice
	{
		public int Id { get; set; }
		public string Reference { get; set; }
		public string Template { get; set; }
		public string Name { get; set; }
	}
}
