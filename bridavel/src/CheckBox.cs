/*
 * A check box: a view showing "[x]" or "[ ]" that flips its bindable Checked when tapped. Checked
 * raises PropertyChanged like any bindable property.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class CheckBox : ContentView
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create("Checked", typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).box.Text = (bool)newValue ? "[x]" : "[ ]");

        readonly Label box;

        public CheckBox()
        {
            box = new Label
            {
                Text = "[ ]",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Content = box;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Checked = !Checked;
            GestureRecognizers.Add(tap);
        }

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }
    }
}
