// Stand-in for ImageCircle.Forms.Plugin (Xam.Plugins.Forms.ImageCircle): CircleImage is a Forms Image with a
// border, drawn in a circle on a phone; the Android renderer's Init that MainActivity calls.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircleImage), Color.White);
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(float), typeof(CircleImage), 0f);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float BorderThickness { get => (float)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public class ImageCircleRenderer
    {
        /// <summary>CircleImage is a Forms Image, so the platform's image renderer draws it: nothing to register.</summary>
        public static void Init()
        {
        }
    }
}
