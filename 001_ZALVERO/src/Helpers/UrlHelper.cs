using System;
using Xamarin.Forms.Internals;

namespace ZALVERO.Helpers
{
    [Preserve(AllMembers = true)]
    public static class UrlHelper
    {
        public static bool TryParseUrl(string url, out Uri uri)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    return true;
                }
            }
            if (Uri.TryCreate("http://" + url, UriKind.Absolute, out uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    return true;
                }
            }
            uri = null;
            return false;
        }
    }
}
