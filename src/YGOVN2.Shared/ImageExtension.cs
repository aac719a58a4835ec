namespace YGOVN2.Shared
{
    public static class ImageExtension
    {
        // Images are served by the site itself: an image's CDN link is its stored path.
        public static string GetCDNLink(this string image) => image;

        // Mobile sites are served on an "m." host.
        public static bool IsNotMobile(this string host) => !host.StartsWith("m.", StringComparison.OrdinalIgnoreCase);
    }
}
