/*
 * Rounds a view's corners: setting the attached CornerRadius adds the platform effect registered
 * as "bridavel.RoundCornersEffect" to the view, and setting it back to 0 removes it.
 */
using System.Linq;
using Xamarin.Forms;

namespace bridavel.Effects
{
    /// <summary>
    /// The class is also its own effect: an instance added to a view is resolved to the platform
    /// implementation through the name passed to base.
    /// </summary>
    public class RoundCornersEffect : RoutingEffect
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0,
            propertyChanged: OnCornerRadiusChanged);

        public RoundCornersEffect() : base("bridavel.RoundCornersEffect")
        {
        }

        public static int GetCornerRadius(BindableObject view)
        {
            return (int)view.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(BindableObject view, int value)
        {
            view.SetValue(CornerRadiusProperty, value);
        }

        static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Bindables that are not views have no Effects list and are ignored.
            if (!(bindable is View view)) return;

            var effect = view.Effects.OfType<RoundCornersEffect>().FirstOrDefault();
            // Going from one positive radius to another keeps the existing effect, and a negative
            // radius neither adds nor removes it. For example, 0 to 8 adds the effect, 8 to 12
            // keeps it, and 12 to 0 removes it.
            if ((int)newValue > 0 && effect == null)
                view.Effects.Add(new RoundCornersEffect());
            else if ((int)newValue == 0 && effect != null)
                view.Effects.Remove(effect);
        }
    }
}
