namespace InterfaceService.Services
{
    public interface IImageService
    {
        string DecodeFileAvatarUrl(string path);
    }

    // Images are kept at their own addresses: the url is the stored path.
    public class ImageService : IImageService
    {
        public string DecodeFileAvatarUrl(string path) => path ?? string.Empty;
    }
}
