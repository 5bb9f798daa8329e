// Stand-in for the Android host (Mono.Android), namespace Android.Util: the display metrics of the device
// (720 x 1280 pixels at density 2) and unit conversion.
namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Medium = 160,
        High = 240,
        Xhigh = 320,
        Xxhigh = 480
    }

    /// <summary>
    /// New metrics start here as a 720 x 1280 screen at density 2, while a new Android
    /// DisplayMetrics holds zeros until it is filled.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;

        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xhigh;

        public float ScaledDensity { get; set; } = 2f;

        public float Xdpi { get; set; } = 320f;

        public float Ydpi { get; set; } = 320f;

        public int WidthPixels { get; set; } = 720;

        public int HeightPixels { get; set; } = 1280;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5
    }

    public class TypedValue : Java.Lang.Object
    {
        /// <summary>
        /// The value in pixels, e.g. 10 dip at density 2 gives 20.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt:
                    return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In:
                    return value * metrics.Xdpi;
                case ComplexUnitType.Mm:
                    return value * metrics.Xdpi / 25.4f;
                // A unit outside the enum gives the value back unchanged here, whereas Android
                // returns 0 for it.
                default:
                    return value;
            }
        }
    }
}
