// Stand-in for the Android host (Mono.Android), namespace Java.Text: SimpleDateFormat parsing, handed on to
// .NET date parsing in the device's time zone.
using System;
using System.Globalization;
using System.Text;

namespace Java.Text
{
    public class SimpleDateFormat : Java.Lang.Object
    {
        private readonly string pattern;

        public SimpleDateFormat(string pattern)
        {
            this.pattern = pattern ?? throw new ArgumentNullException(nameof(pattern));
        }

        /// <summary>
        /// Reads the text as a local date and time, e.g. "2024-03-01" with "yyyy-MM-dd" gives local
        /// midnight of that day.
        /// </summary>
        public Java.Util.Date Parse(string source)
        {
            var value = DateTime.ParseExact(source, ToNetPattern(pattern), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
            return new Java.Util.Date(new DateTimeOffset(value).ToUnixTimeMilliseconds());
        }

        // y, M, d, H, h, m and s mean the same in both; Java's a (am/pm) and S (milliseconds) differ.
        private static string ToNetPattern(string javaPattern)
        {
            var result = new StringBuilder();
            foreach (var c in javaPattern)
            {
                if (c == 'a')
                    result.Append("tt");
                else if (c == 'S')
                    result.Append('f');
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
