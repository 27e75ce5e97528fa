/*
 * Builds a page that shows a web address in a WebView below a gray header bar holding a close
 * image and a status label. The constructor builds the whole layout. After that, the WebView's
 * navigation events drive the label: it reads "Loading" while a page loads and shows the passed
 * title once navigation ends. Tapping the close image pops the page from the modal stack.
 */
using System;

using Xamarin.Forms;

namespace bridavel
{
    public class VideoPopup : ContentPage
    {
        public Label LoadingLabel;
        /// <summary>
        /// Kept so the navigated handler can put the title back on the label after each load.
        /// </summary>
        private readonly string passedTitle;

        public VideoPopup(string iPassedTitle, string passedURL)
        {
            passedTitle = iPassedTitle;
            Title = passedTitle;


            StackLayout topPopupSL = new StackLayout { Orientation = StackOrientation.Horizontal };
            topPopupSL.BackgroundColor = Color.LightGray;

            // On iOS the top inset goes to the header so its gray reaches behind the notch. Top is
            // set to zero before the remaining insets pad the page, so the top inset is not
            // applied twice; for example, insets (0,44,0,34) give the header a top padding of 44
            // and the page a padding of (0,0,0,34).
            if (Device.RuntimePlatform == Device.iOS)
            {
                //if is on iOS, we have to take into account the notch
                Thickness safeAreaInsets = DependencyService.Get<IHelperClasses>().SafeArea();
                if (safeAreaInsets.Top > 0)
                {
                    topPopupSL.Padding = new Thickness(0, safeAreaInsets.Top, 0, 0);
                    safeAreaInsets.Top = 0;
                    Padding = safeAreaInsets;
                }
                else
                {
                    // With no top inset, a fixed 20 units leaves room for the status bar.
                    topPopupSL.Padding = new Thickness(0, 20, 0, 0);
                }


            }

            Image closeImage = new Image { WidthRequest = 30, HeightRequest = 30 };
            closeImage.Source = "close_circle_button.png";

            StackLayout closeImageSL = new StackLayout { Orientation = StackOrientation.Horizontal };
            closeImageSL.Children.Add(closeImage);
            closeImageSL.Padding = new Thickness(2, 10, 10, 10);
            AbsoluteLayout.SetLayoutFlags(closeImageSL, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(closeImageSL, new Rectangle(0.01, 0.03, -1, -1));

            TapGestureRecognizer closeTapGesture = new TapGestureRecognizer();
            closeTapGesture.Tapped += (s, e) =>
            {

                Navigation.PopModalAsync();
            };
            closeImageSL.GestureRecognizers.Add(closeTapGesture);

            LoadingLabel = new Label
            {
                Text = "Loading",
                TextColor = Color.Black,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            LoadingLabel.FontFamily = App.robotoLightFont;

            topPopupSL.Children.Add(closeImageSL);
            topPopupSL.Children.Add(LoadingLabel);


            WebView webView = new WebView
            {
                Source = new UrlWebViewSource
                {
                    Url = passedURL
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Both handlers rewrite the same label, so every in-page link first shows "Loading"
            // and then shows the title again.
            webView.Navigating += webOnNavigating;
            webView.Navigated += webOnEndNavigating;

            StackLayout psl = new StackLayout { Padding = new Thickness(00, 0, 0, 0) };
            psl.Children.Add(topPopupSL);
            psl.Children.Add(webView);

            Content = psl;
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            LoadingLabel.Text = "Loading";
        }


        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            // The navigation result is not checked, so the title appears whether the load
            // succeeded or failed.
            LoadingLabel.Text = passedTitle;
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        private void OnCloseClicked(object s, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
