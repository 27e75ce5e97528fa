/*
 * Shows a page of the app's release notes, built in code as one formatted label, and closes itself
 * when its cancel button is pressed. The constructor first adjusts padding for the iOS safe area.
 * It then styles WhatsNewTextLabel and fills it with spans grouped by version, newest first, with
 * each text line followed by its own newline span. OnButtonCancelClicked pops the page off the
 * modal navigation stack.
 */
using System;
using Xamarin.Forms;

namespace bridavel.LaunchHelp
{
    public partial class WhatsNew : ContentPage
    {
        /// <summary>
        /// Holds the spans built in the constructor; it is given to the label once, after every
        /// span has been added.
        /// </summary>
        private FormattedString formattedString;

        /// <summary>
        /// The named elements topStack and WhatsNewTextLabel are not usable until
        /// InitializeComponent has run, so it must come first.
        /// </summary>
        public WhatsNew()
        {
            InitializeComponent();

            // Only iOS gets safe-area padding; on other platforms the padding from the XAML is
            // left unchanged.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var insets = DependencyService.Get<IHelperClasses>().SafeArea();

                // With a top inset of, say, 44, topStack gets 44 of top padding and the page gets
                // the left, right and bottom insets.
                if (insets.Top > 0)
                {
                    topStack.Padding = new Thickness(0, insets.Top, 0, 0);
                    // Clearing Top on the local copy before assigning Padding keeps the top inset
                    // from being applied to both the page and the stack.
                    insets.Top = 0;
                    Padding = insets;
                }
                else
                {
                    // With no top inset, topStack gets a fixed top padding of 20, and the page
                    // padding is left as it is.
                    topStack.Padding = new Thickness(0, 20, 0, 0);
                }
            }

            // These label settings are the fallback for spans; each span below sets its own
            // FontSize of 20, and the text spans set their own FontAttributes.
            WhatsNewTextLabel.FontSize = 16;
            WhatsNewTextLabel.FontAttributes = FontAttributes.Italic;
            WhatsNewTextLabel.FontFamily = App.robotoLightFont;
            WhatsNewTextLabel.Margin = 10;

            // Spans render in the order they are added: a version heading, then each note line
            // followed by a newline span, then extra newline spans for blank lines between
            // versions.
            formattedString = new FormattedString();
            // new features
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            // Headings are italic; note lines use FontAttributes.None, so they are upright even
            // though the label itself is italic.
            formattedString.Spans.Add(new Span { Text = "Versions : 2.3.0-2.3.2", FontSize = 20, FontAttributes = FontAttributes.Italic });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            // Text spans set no FontFamily of their own, while the newline spans use the regular
            // font family.
            formattedString.Spans.Add(new Span { Text = "* 2.3.2 - Contains additional fixes and improvements.", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "* 38 brand new recipes", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });                                     
            formattedString.Spans.Add(new Span { Text = "* Big Revamp, the entire app has had a revamp, it all works the same but we hope you find the experience quicker, cleaner and more simple.", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "* Various bug fixes.", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            // Two newline spans in a row leave a blank line before the feedback line.
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "Any problems/feedback please get in touch.", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });

            // Together with the newline that ended the line above, these two spans give two blank
            // lines between the 2.3 and 2.2 sections.
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "Versions : 2.2.0-2.2.1", FontSize = 20, FontAttributes = FontAttributes.Italic });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "Now featuring for our Premium subscribers for the first time EVER in ANY recipe app -  Auto adjust recipe option!", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "Simply select a recipe, say what your calorie goal is in the new auto adjust option and the app automatically adjusts the obtetixnt amounts for that recipe to meet your calorie goal !", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            // bug fixes
            formattedString.Spans.Add(new Span { Text = "Various bug fixes.", FontSize = 20, FontAttributes = FontAttributes.None });
            // The first newline ends the line above; the next two give two blank lines before the
            // 2.1 heading.
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });

            formattedString.Spans.Add(new Span { Text = "Versions : 2.1.0", FontSize = 20, FontAttributes = FontAttributes.Italic });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "New option to use the new ZendeBex Calorie & Protein Calculator", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "The app now has over 300 recipes ! - 301 to be exact, so this update brings you :", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "30 new recipes", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "5 new 90 day plan friendly recipes", FontSize = 20, FontAttributes = FontAttributes.None});
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            // Leading spaces indent these lines as sub-items of the line above; the label does no
            // list formatting of its own.
            formattedString.Spans.Add(new Span { Text = "     - 30 new recipes", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "     - 25 new everyday family friendly lean recipes", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            formattedString.Spans.Add(new Span { Text = "Lots of tweaks and improvements.", FontSize = 20, FontAttributes = FontAttributes.None });
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });
            // Together with the newline above, these leave blank space below the last note.
            formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = 20, FontFamily = App.robotoRegularFont });



            // The label shows the text once this assignment runs, after every span is in place; a
            // new version's notes go above the existing sections to keep the newest first.
            WhatsNewTextLabel.FormattedText = formattedString;
           
        }

        //close popup
        public async void OnButtonCancelClicked(System.Object sender, EventArgs args)
        {
            // Any exception from closing is caught and ignored, so a failed close leaves the page
            // open and shows no error.
            try
            {
                // Removes the top page of the modal stack, so this page is expected to have been
                // shown with PushModalAsync.
                await Navigation.PopModalAsync();
            }
            catch
            {

            }
        }
    }
}
