/*
 * Compares the media type of a response's Content-Type header with a string, ignoring case and
 * parameters such as charset.
 */
using System.Net;
using System.Net.Mime;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Extensions
{
    internal static class HttpWebResponseExtension
    {
        internal static bool ContentTypeIs(this HttpWebResponse response, string content)
        {
            var contentType = new ContentType(response.ContentType);

            return string.Compare(contentType.MediaType, content, true) == 0;
        }
    }
}
