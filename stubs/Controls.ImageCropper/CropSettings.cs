// Stands in for the image-cropper package of namespace Controls.ImageCropper (not served here):
// the shape of the crop frame.
namespace Controls.ImageCropper
{
    public class CropSettings
    {
        public enum CropShapeType
        {
            Rectangle,
            Square
        }

        public CropShapeType CropShape { get; set; }
    }
}
