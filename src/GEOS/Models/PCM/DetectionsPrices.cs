/*
 * Sale prices for detections: the response holds one DetectionSalePrice per detection. Each pairs
 * a small id, abbreviation and name record with its list of prices.
 */
using System;
using System.Collections.Generic;

namespace GEOS.Models.PCM
{
	public class DetectionsPricesResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public Error error { get; set; }
		public List<DetectionSalePrice> SalePrices { get; set; }
	}

	public class DetectionSalePrice
	{
		public DetectionInSalePrice Detection { get; set; }
		/// <summary>
		/// Prices is a list, so one detection can carry several Price entries.
		/// </summary>
		public List<Price> Prices { get; set; }
	}

	public class DetectionInSalePrice
	{
		public int Id { get; set; }
		public String Abbreviation { get; set; }
		public String Name { get; set; }
	}
}
