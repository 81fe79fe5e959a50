/*
 * Holds one process-wide dictionary from image list keys to arrays of cached image URLs.
 */
using System.Collections.Generic;
using PokeIn;

namespace ImageCache
{
    static class ImageUrlCache
    {
        internal static Dictionary<string, string[]> UrlCache;

        static ImageUrlCache()
        {
            UrlCache = new Dictionary<string, string[]>();
        }
    }
}
