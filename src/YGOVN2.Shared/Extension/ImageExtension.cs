namespace YGOVN2.Shared
{
    public static class ImageExtension
    {
        // Images are served by the site itself: an image's CDN link is its stored path.
        public static string GetCDNLink(this string path) => path;

        // The mobile site's host starts with "m.".
        public static bool IsNotMobile(this string host) => !host.StartsWith("m.", StringComparison.OrdinalIgnoreCase);
    }
}
