/*
 * Modal page that shows a web address in a WebView under a coloured bar holding a close button and
 * a label. The label shows the loading text while a page loads and the passed title once it has
 * loaded. Tapping the close button pops the page off the modal stack, so the page has to be pushed
 * with PushModalAsync. On iOS the bar is padded so it sits clear of the status bar.
 */
using Xamarin.Forms;

namespace bridavel.Extras
{
    public class BrowserPage : ContentPage
    {

        /// <summary>
        /// Kept so the bar label can go back to the title after each load.
        /// </summary>
        readonly string _passedTitle;

        public Label LoadingLabel;
        public BrowserPage(string iPassedTitle,string passedUrl)
        {
            _passedTitle = iPassedTitle;

            Title = _passedTitle;

            var navStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#39757F"),
                HeightRequest = 64,
                Orientation = StackOrientation.Horizontal
            };

            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the top inset pads the bar, so the bar's colour fills the space behind
                // the status bar, and the other insets pad the page. When no inset is reported, a
                // fixed top padding of 20 units is used instead.
                Thickness safeArea = DependencyService.Get<IHelperClasses>().SafeArea();
                if (safeArea.Top > 0)
                {
                    navStack.Padding = new Thickness(0, safeArea.Top, 0, 0);
                    // Zeroed before the page padding is set, so the top inset is not added a
                    // second time above the bar.
                    safeArea.Top = 0;
                    this.Padding = safeArea;
                }
                else
                {
                    navStack.Padding = new Thickness(0, 20, 0, 0);
                }
            }


            var CloseButton = new Image
            {
                WidthRequest = 35,
                HeightRequest = 35,
                Source = "close_circle_button.png"
            };
            var CloseButtonStack = new StackLayout() { Orientation = StackOrientation.Horizontal };
            CloseButtonStack.Children.Add(CloseButton);
            CloseButtonStack.Padding = new Thickness(5, 10, 10, 10);
            AbsoluteLayout.SetLayoutFlags(CloseButtonStack, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(CloseButtonStack, new Rectangle(0.01, 0.03, -1, -1));

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                Navigation.PopModalAsync();
            };
            CloseButtonStack.GestureRecognizers.Add(tap);

            LoadingLabel = new Label
            {
                Text = AppResources.Browser_Loading,
                TextColor = Color.White,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            LoadingLabel.FontFamily = App.robotoRegularFont;


            navStack.Children.Add(CloseButtonStack);
            navStack.Children.Add(LoadingLabel);


            var webView = new WebView
            {
                Source = new UrlWebViewSource
                {
                    Url = passedUrl
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Navigating fires again for each link followed inside the page and switches the label
            // back to the loading text. Navigated restores the title whatever the result of the
            // navigation.
            webView.Navigating += WebOnNavigating;
            webView.Navigated += WebOnEndNavigating;


            var mainStack = new StackLayout { Padding = new Thickness(0, 0, 0, 0) };
            mainStack.Children.Add(navStack);
            mainStack.Children.Add(webView);
            Content = mainStack;

        }

        void WebOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            LoadingLabel.Text = AppResources.Browser_Loading;
        }

        void WebOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            LoadingLabel.Text = _passedTitle;
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

    }
}
