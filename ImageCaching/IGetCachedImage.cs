/*
 * Declares a cache contract: borrow a random bitmap and give it back, add random images, count and
 * check entries.
 */
using System.Windows.Media.Imaging;

namespace ImageCaching
{
    public interface IGetCachedImage
    {
        BitmapImage GetRandomImage();
        void ReturnImage(BitmapImage image);
        int ImagesAvailable { get; }
        int ImagesLoaded { get; }
        bool AddRandomImage();
        bool ImagePresent(string path);

    }
}
