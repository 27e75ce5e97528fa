/*
 * Extends Button with three bindable string properties for an extra icon, extra text and an icon
 * size, each defaulting to an empty string; the class only stores them and draws nothing itself.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class ExtendedIconButton: Button
    {
        public static readonly BindableProperty ExtraIconProperty =
            BindableProperty.Create(  nameof(ExtraIcon) ,typeof(string), typeof(ExtendedIconButton),"");

        public string ExtraIcon
        {
            get => (string)GetValue(ExtraIconProperty);
            set => SetValue(ExtraIconProperty, value);
        }

		public static readonly BindableProperty ExtraTextProperty =
			BindableProperty.Create(nameof(ExtraText), typeof(string), typeof(ExtendedIconButton), "");

		public string ExtraText
		{
			get => (string)GetValue(ExtraTextProperty);
			set => SetValue(ExtraTextProperty, value);
		}

		public static readonly BindableProperty ExtraIconSizeProperty =
			BindableProperty.Create(nameof(ExtraIconSize), typeof(string), typeof(ExtendedIconButton), "");

		public string ExtraIconSize
		{
			get => (string)GetValue(ExtraIconSizeProperty);
			set => SetValue(ExtraIconSizeProperty, value);
		}

	}
}
