// Stand-in for XFGloss: the gradient background a page may carry (an attached property holding a Gradient of
// GradientSteps); the text screen keeps it as set.
using System.Collections.Generic;
using Xamarin.Forms;

namespace XFGloss
{
    public class GradientStep
    {
        public Color StepColor { get; set; }
        public double StepPercentage { get; set; }
    }

    [ContentProperty(nameof(Steps))]
    public class Gradient
    {
        public double Rotation { get; set; }
        public IList<GradientStep> Steps { get; } = new List<GradientStep>();
    }

    public class ContentPageGloss
    {
        public static readonly BindableProperty BackgroundGradientProperty =
            BindableProperty.CreateAttached("BackgroundGradient", typeof(Gradient), typeof(ContentPageGloss), null);

        public static Gradient GetBackgroundGradient(BindableObject bindable) => (Gradient)bindable.GetValue(BackgroundGradientProperty);
        public static void SetBackgroundGradient(BindableObject bindable, Gradient value) => bindable.SetValue(BackgroundGradientProperty, value);
    }
}
