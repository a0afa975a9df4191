// Stand-in for Xamarin.Essentials (its library for this platform throws from every device API):
// MediaPicker. Picking a photo hands back the newest image in the phone's media folder; taking a
// photo hands back that image as the camera's shot. With no image there, the user has cancelled
// and null comes back.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync() => Task.FromResult(NewestPhoto());

        public static Task<FileResult> CapturePhotoAsync() => Task.FromResult(NewestPhoto());

        static FileResult NewestPhoto() => MediaFolder.Newest(path => FileResult.ContentTypeOf(path).StartsWith("image/"));
    }
}
