// Stands in for the image-cropper package of namespace Controls.ImageCropper (not served here):
// ImageCropper.Current.Crop, whose task ends with the path of the cropped image. The phone has
// no screen to crop on, so the image comes back as it was given.
using System.Threading.Tasks;

namespace Controls.ImageCropper
{
    public class ImageCropper
    {
        public static ImageCropper Current { get; } = new ImageCropper();

        public Task<string> Crop(CropSettings settings, string imageFile)
        {
            return Task.FromResult(imageFile);
        }
    }
}
