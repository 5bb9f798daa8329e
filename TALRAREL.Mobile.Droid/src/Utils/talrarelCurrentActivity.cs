/*
 * Holds one process-wide ICurrentActivity, built on first read. With PublicationOnly, threads that
 * race may each build one, but all of them get the same published instance.
 */
using System;
using TALRAREL.Mobile.Droid.Implementations;
using TALRAREL.Mobile.Droid.Interfaces;

namespace TALRAREL.Mobile.Droid.Utils
{
    public static class talrarelCurrentActivity
    {
        static Lazy<ICurrentActivity> implementation = new Lazy<ICurrentActivity>(() => new talrarelCurrentActivityImplementation(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public static ICurrentActivity Current
        {
            get
            {
                return implementation.Value;
            }
        }
    }
}
