/*
 * Helpers for URIs and URL-safe Base64. ParseQuery takes the query text of an absolute or relative
 * URI and hands it to ParseQueryString, which splits it into URL-decoded name/value pairs.
 * IsPrefixOf tests whether one absolute URI lies under another's path. The two Base64Url methods
 * convert between bytes and the unpadded URL-safe Base64 alphabet.
 */
using System;
using System.Collections.Specialized;
using System.Net;

namespace MatchSolitaire.Model
{
    internal static class UriExtensions
    {
        public static NameValueCollection ParseQuery(this Uri uri)
        {
            if (null == uri) { throw new ArgumentNullException(nameof(uri)); }

            // Uri.Query is only available on absolute URIs, so for a relative URI the query is cut
            // out of the original string by hand.
            return ParseQueryString(uri.IsAbsoluteUri ? uri.Query : GetRelativeQuery(uri.OriginalString));
        }

        /// <summary>
        /// Drops any fragment first, so a '?' after '#' is not taken as the query start. It then
        /// returns everything from the first '?' on: "page?a=1#x" gives "?a=1", and a string with
        /// no '?' gives an empty string.
        /// </summary>
        private static string GetRelativeQuery(string original)
        {
            int hash = original.IndexOf('#');
            if (hash >= 0) { original = original.Substring(0, hash); }
            int start = original.IndexOf('?');
            return start < 0 ? string.Empty : original.Substring(start);
        }

        /// <summary>
        /// Walks the string one '&amp;'-separated segment at a time. Only the first '=' in a
        /// segment splits name from value, so "a=b=c" gives name "a" and value "b=c". A segment
        /// with no '=' is added with a null name and the whole segment as its value. Decoding
        /// happens after splitting, so an encoded '&amp;' or '=' never splits.
        /// </summary>
        private static NameValueCollection ParseQueryString(string query)
        {
            var queryString = new NameValueCollection();

            if (query == null) { return queryString; }

            int length = query.Length;

            // A leading '?' is skipped. An empty string or a lone '?' returns an empty collection.
            int index = ((length > 0) && (query[0] == '?')) ? 1 : 0;
            if (index == length) { return queryString; }

            do
            {
                // find next & while noting first = on the way (and if there are more)

                int equalPosition = -1;
                int endPosition = -1;

                for (int scan = index; scan < length; scan++)
                {
                    if ((equalPosition == -1) && (query[scan] == '='))
                    {
                        // Holds the index just after '=', which is where the value begins.
                        equalPosition = scan + 1;
                    }
                    else if (query[scan] == '&')
                    {
                        endPosition = scan;
                        break;
                    }
                }

                // build up the parameter

                string name;
                if (equalPosition == -1)
                {
                    name = null;
                    equalPosition = index;
                }
                else
                {
                    name = WebUtility.UrlDecode(query.Substring(index, (equalPosition - index) - 1));
                }

                if (endPosition < 0)
                {
                    endPosition = query.Length;
                }

                index = endPosition + 1;

                string value = WebUtility.UrlDecode(query.Substring(equalPosition, endPosition - equalPosition));

                queryString.Add(name, value);
            }
            while (index <= length);

            return queryString;
        }

        /// <summary>
        /// Both URIs must be absolute and share a host. The scheme must match, unless
        /// matchHttpOrHttps is set; then uri only has to be http or https, and baseUri's scheme is
        /// not checked.
        /// </summary>
        public static bool IsPrefixOf(this Uri baseUri, Uri uri, bool matchHttpOrHttps = false)
        {
            if (null == baseUri) { return false; }
            if (null == uri) { return false; }
            if (!baseUri.IsAbsoluteUri) { return false; }
            if (!uri.IsAbsoluteUri) { return false; }
            if (matchHttpOrHttps)
            {
                if (uri.Scheme != "http" && uri.Scheme != "https") { return false; }
            }
            else
            {
                if (baseUri.Scheme != uri.Scheme) { return false; }
            }
            if (baseUri.Host != uri.Host) { return false; }

            // Appending a slash to both paths makes the test stop at segment boundaries: /games is
            // a prefix of /games/1 and of /games itself, but not of /gamesx. The comparison
            // ignores case.
            var baseUriPath = baseUri.AbsolutePath;
            if (!baseUriPath.EndsWith("/"))
                baseUriPath += "/";

            var uriPath = uri.AbsolutePath;
            if (!uriPath.EndsWith("/"))
                uriPath += "/";

            return uriPath.StartsWith(baseUriPath, StringComparison.OrdinalIgnoreCase);
        }

        public static string Base64UrlEncode(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            // Drops the '=' padding and swaps '+' and '/' for '-' and '_'.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static byte[] Base64UrlDecode(string value)
        {
            if (value == null)
            {
                return null;
            }

            // Restores padding from the length: a remainder of 2 needs "==" and a remainder of 3
            // needs "=". A remainder of 1 is left as it is, and Convert.FromBase64String throws
            // FormatException for it.
            int mod = value.Length % 4;

            if (mod == 2)
            {
                value += "==";
            }
            else if (mod == 3)
            {
                value += "=";
            }

            value = value.Replace('_', '/').Replace('-', '+');

            return Convert.FromBase64String(value);
        }
    }
}
