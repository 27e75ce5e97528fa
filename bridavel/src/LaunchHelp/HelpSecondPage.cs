/*
 * Builds a fixed, scrolling help panel from bold black text labels and Font Awesome icon images,
 * all created in the constructor with no state, bindings or event handlers. A vertical stack
 * holds, top to bottom, an intro line, a horizontal row of three layout-style icons with its
 * explanation, then a search icon and a star icon, each followed by its caption. The stack is
 * wrapped in a ScrollView so the text stays readable when it is taller than the screen.
 */
using Xamarin.Forms;

namespace bridavel.LaunchHelp
{
    public class HelpSecondPage : ContentView
    {
        public HelpSecondPage()
        {
            // The ScrollView becomes the view's only child and holds the whole stack, so
            // overflowing content scrolls instead of being clipped.
            ScrollView contentView = new ScrollView();
            StackLayout contentStack = new StackLayout { Orientation = StackOrientation.Vertical };

            Label description = new Label { Text = "Here are a few tips to help you get around the app like a pro.", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 10, 5, 0), FontSize = 14, FontFamily = App.robotoLightFont };
            contentStack.Children.Add(description);

            StackLayout iconStack = new StackLayout { Margin = new Thickness(10, 10, 10, 3), Orientation = StackOrientation.Horizontal };

            // StartAndExpand, CenterAndExpand and EndAndExpand spread the three icons across the
            // row (left, middle and right), with each one taking a share of the spare width.
            Image viewTypeOne = new Image { MinimumWidthRequest = 45, HorizontalOptions = LayoutOptions.StartAndExpand, Source = FontAwesomeProCollections.ImageSource("fas-align-justify", Color.Black) };
            Image viewTypeTwo = new Image { MinimumWidthRequest = 45, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = FontAwesomeProCollections.ImageSource("fas-th-list", Color.Black) };
            Image viewTypeThree = new Image { MinimumWidthRequest = 45, HorizontalOptions = LayoutOptions.EndAndExpand, Source = FontAwesomeProCollections.ImageSource("fas-th-large", Color.Black) };

            iconStack.Children.Add(viewTypeOne);
            iconStack.Children.Add(viewTypeTwo);
            iconStack.Children.Add(viewTypeThree);

            Label desTwo = new Label { Text = "If you see and press one of these buttons it will change the layout of the page, the app has multiple views for lots of pages so you can choose the one that suits you best.", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 0, 5, 25), FontSize = 14, FontFamily = App.robotoLightFont };

            // Children render in the order they are added, so the icon row sits above desTwo even
            // though desTwo was built first.
            contentStack.Children.Add(iconStack);
            contentStack.Children.Add(desTwo);

            Image searchIcon = new Image { MinimumWidthRequest = 45, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = FontAwesomeProCollections.ImageSource("fas-search", Color.Black) };
            Label desThree = new Label { Text = "Pressing this button will let you search for a recipe by name or obtetixnt.", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 0, 5, 25), FontSize = 14, FontFamily = App.robotoLightFont };

            Image favouritesIcon = new Image { MinimumWidthRequest = 45, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = FontAwesomeProCollections.ImageSource("fas-star", Color.Black) };
            Label desFour = new Label { Text = "Love a recipe ? , press the Star icon to add it to your favourites.", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 0, 5, 25), FontSize = 14, FontFamily = App.robotoLightFont };

            // Each icon is added directly before the caption that explains it, which pairs them
            // visually; changing this order breaks the pairing.
            contentStack.Children.Add(searchIcon);
            contentStack.Children.Add(desThree);
            contentStack.Children.Add(favouritesIcon);
            contentStack.Children.Add(desFour);

            contentView.Content = contentStack;
            // Content is assigned only after the stack is filled and attached to the ScrollView.
            Content = contentView;
        }
    }
}
