/*
 * Builds a second fixed, scrolling help panel in the constructor: an intro line, then a horizontal
 * demo row that shows a method step before and after tapping, followed by edit and delete icons
 * with their captions and a closing note. The demo row uses ExtendedLabel, whose IsStrikeThrough
 * property lets the same text appear plain and crossed out. Nothing is bound or handled; the view
 * is static text and images wrapped in a ScrollView.
 */
using Xamarin.Forms;

namespace bridavel.LaunchHelp
{
    public class HelpThirdPage : ContentView
    {
        public HelpThirdPage()
        {
            var contentView = new ScrollView();
            var contentStack = new StackLayout { Orientation = StackOrientation.Vertical };

            Label description = new Label { Text = "A few more things.",TextColor=Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 10, 5, 0), FontSize = 14, FontFamily = App.robotoLightFont };
            contentStack.Children.Add(description);

            // This row mimics tapping a step: a bullet and plain "Add Water...", a pointing-hand
            // icon, then another bullet and the same text struck through.
            StackLayout icons = new StackLayout { Margin = new Thickness(10, 10, 10, 3), Orientation = StackOrientation.Horizontal };      

            // Separate bullet labels are needed for the two positions because a Xamarin.Forms view
            // can sit in only one layout at a time.
            ExtendedLabel listOneOne = new ExtendedLabel { Text = "\u2022 ", TextColor = Color.Black, FontSize = 16, Margin = new Thickness(2, 2, 2, 2), FontFamily = App.robotoLightFont };

            ExtendedLabel listTwoOne = new ExtendedLabel { Text = "\u2022 ", TextColor = Color.Black, FontSize = 16, Margin = new Thickness(2, 2, 2, 2), FontFamily = App.robotoLightFont };
            // The only difference between this label and listTwoThree is IsStrikeThrough (false
            // here, true there), which produces the before and after look.
            ExtendedLabel listTwoTwo = new ExtendedLabel { Text = "Add Water...", IsStrikeThrough = false, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.Black, FontSize = 16, Margin = new Thickness(0, 2, 2, 0), FontFamily = App.robotoLightFont };
            Image tap = new Image { MinimumWidthRequest = 35, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = FontAwesomeProCollections.ImageSource("far-hand-point-up", Color.Black) };
            ExtendedLabel listTwoThree = new ExtendedLabel { Text = "Add Water...", IsStrikeThrough = true, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.Black, FontSize = 16, Margin = new Thickness(0, 2, 2, 0), FontFamily = App.robotoLightFont };


            // The add order, not the declaration order, sets the left-to-right sequence, so the
            // tap icon sits between the plain and the struck-through text.
            icons.Children.Add(listOneOne);
            icons.Children.Add(listTwoTwo);
            icons.Children.Add(tap);
            icons.Children.Add(listTwoOne);
            icons.Children.Add(listTwoThree);

            Label desTwo = new Label { Text = "Tapping on the method as you go crosses it off so you don't lose your place. If you cook it again simply press the reset method button.",TextColor=Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 0, 5, 25), FontSize = 14, FontFamily = App.robotoLightFont };

            contentStack.Children.Add(icons);
            contentStack.Children.Add(desTwo);

            Image editIcon = new Image { MinimumWidthRequest = 45, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = FontAwesomeProCollections.ImageSource("fas-pencil-alt", Color.Black) };
            Label desThree = new Label { Text = "When viewing your shopping list this button lets you edit the item.",TextColor=Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 0, 5, 25), FontSize = 14, FontFamily = App.robotoLightFont };

            Image deleteIcon = new Image { MinimumWidthRequest = 45, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = FontAwesomeProCollections.ImageSource("far-trash-alt", Color.Black) };
            // Its bottom margin is 10 rather than the 25 used elsewhere, which leaves a smaller
            // gap before the closing desFive label.
            Label desFour = new Label { Text = "And this button will delete it. Don't forget you can also change views to see your list by recipe or as a total.", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 0, 5, 10), FontSize = 14, FontFamily = App.robotoLightFont };


            contentStack.Children.Add(editIcon);
            contentStack.Children.Add(desThree);
            contentStack.Children.Add(deleteIcon);
            contentStack.Children.Add(desFour);

            Label desFive = new Label { Text = "We hope you find the rest of the app easy and fun to use, but if you do get stuck please visit the help section that has FAQ's, links to tutorial videos and a way to get in touch!", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 0, 5, 25), FontSize = 14, FontFamily = App.robotoLightFont };


            // desFive is added last, so the closing note sits at the bottom of the scrolled
            // content.
            contentStack.Children.Add(desFive);

            // The filled stack is attached to the ScrollView before that ScrollView becomes the
            // view's Content.
            contentView.Content = contentStack;
            Content = contentView;

        }
    }
}
