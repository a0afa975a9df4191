/*
 * The data shown for one article: reference, an inactive flag, carousel images, name, seller, sale
 * price, family, plain and HTML descriptions, main characteristics, and a replacement with its
 * image.
 */
using GEOS.Views.CCM.Drawer_Views;
using SignaturePad;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models.PCM
{
	public class Article_Properties
	{
		public String Reference { get; set; }
		/// <summary>
		/// IsNotActive is a negated flag: true means the article is not active.
		/// </summary>
		public Boolean IsNotActive { get; set; }
		public List<ImagesToCarousel> CommercialImages { get; set; }
		public String Name { get; set; }
		public String Seller { get; set; }
		public String SalePrice { get; set; }
		public String Family { get; set; }
		public String Description { get; set; }
		public String HTMLDescription { get; set; }
		public String MainCharacteristics { get; set; }
		public Replacement Replacement { get; set; }
		/// <summary>
		/// The replacement's image is held as a ready ImageSource, apart from the Replacement
		/// record itself.
		/// </summary>
		public ImageSource ImageOfReplacement { get; set; }
	}
}
