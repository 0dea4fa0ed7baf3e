// Replaces FFImageLoading.Forms.Platform (the Android side of Xamarin.FFImageLoading.Forms, not served): the start-up
// calls the Android head makes. There is no native renderer to set up here, so they do nothing.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }

        public static void InitImageViewHandler()
        {
        }
    }
}
