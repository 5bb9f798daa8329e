/*
 * Routing effect whose properties hold shadow settings for a platform effect, found by the
 * group-qualified id passed to the base constructor.
 */
using Xamarin.Forms;

namespace TALRAREL.Mobile.Utils
{
    class talrarelShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }
        public Color Color { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }

        public talrarelShadowEffect() : base("talrarelShadowRendering.talrarelShadowEffect")
        {
        }
    }
}
