// Stand-in for the Android host (Mono.Android), namespace Android.Net: Uri, parsed from its text into scheme,
// authority, path, query and fragment as Android does (hierarchical when the part after the scheme starts with
// '/', opaque otherwise, e.g. "tel:123"); the getters give the decoded parts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.OS;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
            var colon = IndexOfScheme(text);
            var hash = text.IndexOf('#');
            if (colon >= 0 && (hash < 0 || colon < hash))
                Scheme = text.Substring(0, colon);
            if (hash >= 0)
                EncodedFragment = text.Substring(hash + 1);
            EncodedSchemeSpecificPart = text.Substring(colon + 1, (hash >= 0 ? hash : text.Length) - colon - 1);

            var ssp = EncodedSchemeSpecificPart;
            IsHierarchical = Scheme == null || ssp.StartsWith("/");
            if (!IsHierarchical)
                return;
            var rest = ssp;
            if (rest.StartsWith("//"))
            {
                var end = rest.IndexOfAny(new[] { '/', '?' }, 2);
                EncodedAuthority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
                rest = end < 0 ? "" : rest.Substring(end);
            }
            var question = rest.IndexOf('?');
            EncodedPath = question < 0 ? rest : rest.Substring(0, question);
            if (question >= 0)
                EncodedQuery = rest.Substring(question + 1);
        }

        public string Scheme { get; }

        public bool IsHierarchical { get; }

        public bool IsOpaque => !IsHierarchical;

        public string EncodedSchemeSpecificPart { get; }

        public string EncodedAuthority { get; }

        public string EncodedPath { get; }

        public string EncodedQuery { get; }

        public string EncodedFragment { get; }

        public string SchemeSpecificPart => Decode(EncodedSchemeSpecificPart);

        public string Authority => Decode(EncodedAuthority);

        public string Host
        {
            get
            {
                var authority = EncodedAuthority;
                if (authority == null)
                    return null;
                var at = authority.LastIndexOf('@');
                var host = authority.Substring(at + 1);
                var port = host.LastIndexOf(':');
                return Decode(port >= 0 ? host.Substring(0, port) : host);
            }
        }

        public string Path => Decode(EncodedPath);

        public string Query => Decode(EncodedQuery);

        public string Fragment => Decode(EncodedFragment);

        public IList<string> PathSegments => EncodedPath == null ? new List<string>()
            : EncodedPath.Split('/').Where(s => s.Length > 0).Select(Decode).ToList();

        public string LastPathSegment => PathSegments.LastOrDefault();

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
                throw new ArgumentNullException(nameof(uriString));
            return new Uri(uriString);
        }

        /// <summary>
        /// "file://" plus the file's absolute path, encoded.
        /// </summary>
        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            return new Uri("file://" + Encode(file.AbsolutePath, "/"));
        }

        /// <summary>
        /// An opaque URI from its decoded parts, e.g. ("mailto", "a@b.c", null) gives "mailto:a%40b.c".
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            if (scheme == null || ssp == null)
                throw new ArgumentNullException(scheme == null ? nameof(scheme) : nameof(ssp));
            return new Uri(scheme + ":" + Encode(ssp, null) + (fragment == null ? "" : "#" + Encode(fragment, null)));
        }

        /// <summary>
        /// Percent-encodes everything except letters, digits, "_-!.~'()*" and the allowed characters.
        /// </summary>
        public static string Encode(string s, string allow)
        {
            if (s == null)
                return null;
            var result = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                var c = (char)b;
                if (b < 0x80 && (char.IsAsciiLetterOrDigit(c) || "_-!.~'()*".IndexOf(c) >= 0 || (allow != null && allow.IndexOf(c) >= 0)))
                    result.Append(c);
                else
                    result.Append('%').Append(b.ToString("X2"));
            }
            return result.ToString();
        }

        public static string Decode(string s)
        {
            // A malformed escape such as "%zz" is left as it is by System.Uri.UnescapeDataString,
            // unlike Android's Uri.decode, which puts U+FFFD in its place.
            return s == null ? null : System.Uri.UnescapeDataString(s);
        }

        public override string ToString()
        {
            return text;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other.text == text;
        }

        public override int GetHashCode()
        {
            return text.GetHashCode();
        }

        // The scheme ends at the first ':' that comes before any '/', '?' or '#'.
        private static int IndexOfScheme(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c == ':')
                    return i;
                if (c == '/' || c == '?' || c == '#')
                    return -1;
            }
            return -1;
        }
    }
}
