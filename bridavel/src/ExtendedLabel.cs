/*
 * A Label that can be struck through.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class ExtendedLabel : Label
    {
        /// <summary>
        /// Turning the flag on or off replaces the label's whole TextDecorations value, so an
        /// Underline set earlier is lost either way.
        /// </summary>
        public static readonly BindableProperty IsStrikeThroughProperty = BindableProperty.Create("IsStrikeThrough", typeof(bool), typeof(ExtendedLabel), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ExtendedLabel)bindable).TextDecorations = (bool)newValue ? TextDecorations.Strikethrough : TextDecorations.None);

        public bool IsStrikeThrough
        {
            get { return (bool)GetValue(IsStrikeThroughProperty); }
            set { SetValue(IsStrikeThroughProperty, value); }
        }
    }
}
