/*
 * Declares the six states a download can be in, starting from None.
 */
using QuaviZo.Helper;
using System.Drawing.Imaging;
using MediaInfoLib;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public enum DownloadStatus { None, Downloading, Paused, Success, Failed, Canceled }

}
