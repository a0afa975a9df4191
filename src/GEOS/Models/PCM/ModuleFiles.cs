namespace GEOS.Models.PCM
{
	/// <summary>
	/// An image of a module or detection; the app builds its address from Id and FileName.
	/// </summary>
	public class ImageModule
	{
		public int Id { get; set; }
		public string FileName { get; set; }
	}

	/// <summary>
	/// A PDF attached to a module or detection, downloaded by Id.
	/// </summary>
	public class AttachmentModule
	{
		public int Id { get; set; }
		public string FileName { get; set; }
		public string Description { get; set; }
	}
}
