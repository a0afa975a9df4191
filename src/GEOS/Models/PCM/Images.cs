/*
 * The reply for a module image: the success flag, company, terms and error, with the image content
 * held as a single string.
 */
using System;

namespace GEOS.Models.PCM
{
	public class ModuleImageResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public Error error { get; set; }
		public ImageContent Image { get; set; }
	}

	public class ImageContent
	{
		/// <summary>
		/// The image is carried entirely as text, so it must be turned into bytes or an ImageSource
		/// before display.
		/// </summary>
		public String Content { get; set; }
	}
}
