/*
 * The data shown for one component: name, carousel images, sale price as text, family and
 * description.
 */
using GEOS.Views.CCM.Drawer_Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models.PCM
{
	public class Component_Properties
	{
		public String Name { get; set; }
		public List<ImagesToCarousel> CommercialImages { get; set; }
		public String SalePrice { get; set; }
		public String Family { get; set; }
		public String Description { get; set; }
	}
}
