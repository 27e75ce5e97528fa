/*
 * The shopping list's group header: the group's LongName on the divider colour.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class TodoListGroupHeaderCS : ViewCell
    {
        public TodoListGroupHeaderCS()
        {
            var nameLabel = new Label
            {
                FontSize = 18,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 0, 5),
                FontFamily = App.robotoLightFont
            };
            // Reads LongName from the group object the list sets as each header's binding context;
            // a group without it leaves the label empty.
            nameLabel.SetBinding(Label.TextProperty, "LongName");

            // The colour is on the StackLayout, so it fills the header while the label keeps a
            // margin of 5 on every side except the right.
            View = new StackLayout
            {
                BackgroundColor = Color.FromHex("#039BE5"),
                Children = { nameLabel }
            };
        }
    }
}
