using System;

namespace QuaviZo.Helper
{
    /// <summary>
    /// Logging sink; the four-argument overloads carry the object, action and message separately.
    /// </summary>
    public interface ILogger
    {
        void WriteLine(string name, string msg);

        void WriteError(string name, string errorMsg);
        void WriteError(string errorObject, string name, string errorAction, string errorMsg);

        void WriteWarning(string errorObject, string name, string errorAction, string errorMsg);
    }

    /// <summary>
    /// Flags meant to be combined; each value is a single bit, matching the shell thumbnail flags.
    /// </summary>
    [Flags]
    public enum ThumbnailOptions
    {
        None = 0,

        /// <summary>
        /// Returns an image that is at least as large as the requested size. The default behavior is to return an image that is no larger than the requested size.
        /// </summary>
        BiggerSizeOk = 0x00000001,

        /// <summary>
        /// The thumbnail is not saved to the thumbnail cache. Only the thumbnail cache is checked for an existing thumbnail.
        /// </summary>
        InMemoryOnly = 0x00000002,

        /// <summary>
        /// Only returns an image if there is an icon or a thumbnail that is already cached. Will fail if the imageis not in the cache.
        /// </summary>
        IconOnly = 0x00000004,

        /// <summary>
        /// This flag is intended for use when an application requires a high-quality thumbnail. The five resolutions cached are 32, 96, 256,
        /// 1024, and 1600 pixels. Other sizes will be upscaled. This flag can result in slower performance.
        /// </summary>
        ThumbnailOnly = 0x00000008,

        /// <summary>
        /// Shell will fail if the image is not already in cache and things would need to be done to create it.
        /// </summary>
        InCacheOnly = 0x00000010
    }
}
