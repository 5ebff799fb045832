/*
 * Returns a copy of a URI with only its port replaced.
 */
namespace Highway.Common.Utilities
{
    public static class Uris
    { 
        public static Uri WithPort(this Uri uri, short port)
            => new UriBuilder(uri) { Port = port }.Uri;
    }
}
