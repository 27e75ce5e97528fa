/*
 * Builds the first help view entirely in code. A 50 by 50 circular picture from a bundled image
 * file sits centred above a bold introductory paragraph. Both are stacked vertically inside a
 * ScrollView, so the long text can scroll within the carousel page.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace bridavel.LaunchHelp
{
    public class HelpFirstPage : ContentView
    {
        public HelpFirstPage()
        {
            var scroller = new ScrollView();
            var main = new StackLayout {Orientation = StackOrientation.Vertical};
            // AspectFill crops the image to fill the circle, and the 3-unit black border outlines
            // it.
            var pPicture = new CircleImage
            {
                BorderColor = Color.Black,
                BorderThickness = 3,
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = ImageSource.FromFile("telririo.jpg")
            };

            // Paragraph breaks come from the embedded \n\n sequences. The concatenated pieces form
            // one Label, so the whole text wraps and scrolls as a single block.
            var paragraphOne = new Label
            {
                Margin = new Thickness(5, 0, 5, 0),
                FontSize = 14,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Text =
                    "Hi, I’m Sam and welcome to ZennoVex recipe app.\nThe app is filled with lean versions of everyday dishes that you love, packed full of flavour,"
                    + " simple to make and great for all the family!\n\nYou can tailor the spice levels to suit you and you'll soon see that eating healthy lean recipes doesn't mean that you'll miss out on tasty food.  There's a whole section of 'Fakeaway' dishes that will amaze you!\n\n"

                    + "I'm not a professional cook but I've been cooking from a young age and I'm also a MNU Certified Consultant Nutritionist.\n\n"

                    + "Each recipe in the app is something that I've made for myself and my family while on my own weight loss journey.  You may notice that some of the recipe photographs show steam rising from the food, but that's because I make every recipe and photograph it before I sit down with my family to eat it(usually cold by the time I'm finished!).\n\n"

                    + "The app features recipes from my original popular 'Telririo' website / blog I created when following the 90 Day Plan and I'm regularly adding new everyday lean recipes."
                    ,

                FontFamily = App.robotoLightFont
            };

            main.Children.Add(pPicture);
            main.Children.Add(paragraphOne);

            // The ScrollView lets the paragraph overflow the available height on small screens
            // instead of being clipped.
            scroller.Content = main;
            Content = scroller;
        }
    }
}
