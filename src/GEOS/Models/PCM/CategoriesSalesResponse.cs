/*
 * The sales-by-category reply: the list of CategorySales next to a success flag, company, terms
 * and error.
 */
using System.Collections.Generic;

namespace GEOS.Models.PCM
{
	public class CategoriesSalesResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public List<CategorySales> Categories { get; set; }
		public Error error { get; set; }
	}
}
