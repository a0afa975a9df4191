/*
 * The data shown for one module: template id, carousel images, name, price text, category and
 * description. It also has separate lists of supported ways, detections and options.
 */
using GEOS.Views.CCM.Drawer_Views;
using SignaturePad;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models.PCM
{
	public class Module_Properties
	{
		public int TemplateID { get; set; }
		public List<ImagesToCarousel> Images { get; set; }
		public String Name { get; set; }
		public String PriceToDisplay { get; set; }
		public String Category { get; set; }
		public String Description { get; set; }
		/// <summary>
		/// The three lists share the SupportedClassModule type, so an entry is identified by its
		/// name and group, not by which list it sits in.
		/// </summary>
		public List<SupportedClassModule> SupportedWays { get; set; }
		public List<SupportedClassModule> SupportedDetections { get; set; }
		public List<SupportedClassModule> SupportedOptions { get; set; }
	}
}
