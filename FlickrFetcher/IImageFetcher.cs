/*
 * Lets callers take and give back picture urls, and count them.
 */
namespace FlickrFetcher
{
    public interface IImageFetcher
    {
        string GetRandomPictureUrl();
        void ReturnRandomPictureUrl(string url);
        int GetImageCount();
    }
}
