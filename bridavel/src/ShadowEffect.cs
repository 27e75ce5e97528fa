/*
 * Routes a label shadow to the platform effect registered as "bridavel.LabelShadowEffect",
 * carrying its radius and X/Y offset.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class ShadowEffect : RoutingEffect
    {
        public ShadowEffect() : base("bridavel.LabelShadowEffect")
        {
        }

        public float Radius { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
    }
}
