/*
 * Label renderer that turns an AwesomeLabel's text into an icon glyph. When
 * FontAwesomeProCollections maps the text to a non-empty icon, it loads the matching font file
 * from the app's assets, applies it to the native TextView and replaces the label text with the
 * glyph. This runs on first attach and again whenever Text, FormattedText or FontSize changes.
 */
using System;
using System.ComponentModel;

using Android.Widget;
using bridavel;
using bridavel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AwesomeLabel), typeof(AwesomeLabelRenderer))]
namespace bridavel.Droid
{
    public class AwesomeLabelRenderer : LabelRenderer
    {

        public AwesomeLabelRenderer(Android.Content.Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            var label = (AwesomeLabel)Element;
            UpdateUi(label, Control);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var label = Element as AwesomeLabel;

            // Setting view.Text inside UpdateUi re-enters this handler through TextProperty, so
            // the next lookup is made with the glyph itself as the key.
            if ((label != null && e.PropertyName == Label.TextProperty.PropertyName) ||
                e.PropertyName == Label.FormattedTextProperty.PropertyName ||
                e.PropertyName == Label.FontSizeProperty.PropertyName)
            {
                UpdateUi(label, Control);
            }
        }

        private void UpdateUi(AwesomeLabel view, TextView control)
        {
			var icon = FontAwesomeProCollections.GetIcon(view.Text);

            // Text with no icon mapping is left as plain text in its current typeface.
            if (icon != null && icon.Length > 0)
            {
                var fontVariant = FontAwesomeProCollections.GetFontShortDroid(view.Text);
                Android.Graphics.Typeface tf;
                try
                {
                    // The asset path depends on the text's font variant; a missing or unreadable
                    // file throws, the error is logged, and both text and typeface stay unchanged.
                    tf = Android.Graphics.Typeface.CreateFromAsset(Context.Assets, fontVariant);
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Error("_Xamdroid", string.Format("Could not get Typeface: {0} Error: {1}", fontVariant, ex));
                    return;
                }

                // The typeface is set before the text is swapped, so the glyph is drawn in the
                // icon font.
                control.Typeface = tf;
                view.Text = icon;
            }



        }
    }
}
