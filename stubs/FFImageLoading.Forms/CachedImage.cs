// Stand-in for FFImageLoading (Xamarin.FFImageLoading.Forms): CachedImage is a Forms Image with the
// placeholder and downsampling settings the code sets; the renderer's Init that MainActivity calls.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty DownsampleHeightProperty =
            BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        /// <summary>Shown while Source loads.</summary>
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        /// <summary>Shown when Source cannot be loaded.</summary>
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public double DownsampleHeight { get => (double)GetValue(DownsampleHeightProperty); set => SetValue(DownsampleHeightProperty, value); }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        /// <summary>CachedImage is a Forms Image, so the platform's image renderer draws it: nothing to register.</summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace FFImageLoading
{
    /// <summary>The code imports this namespace (the image service's) but calls nothing in it.</summary>
    public static class ImageService
    {
    }
}

namespace FFImageLoading.Work
{
    /// <summary>The code imports this namespace (the loading work's) but calls nothing in it.</summary>
    public class TaskParameter
    {
    }
}

namespace FFImageLoading.Transformations
{
    /// <summary>The code imports this namespace (Xamarin.FFImageLoading.Transformations) but uses no transformation.</summary>
    public class CircleTransformation
    {
    }
}
