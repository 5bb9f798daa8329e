// Stand-in for the Android host (Mono.Android), namespace Java.Util: Date, milliseconds since the epoch.
using System;

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date() : this(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
        {
        }

        public Date(long date)
        {
            Time = date;
        }

        public long Time { get; set; }
    }
}
