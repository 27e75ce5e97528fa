/*
 * Shows a page with a three-image carousel that advances by itself on a timer, a label that signs
 * in anonymously when tapped, and buttons that push sign-up and login pages as modals. The
 * constructor fills tickerPosts, builds the carousel and wires the tap. OnAppearing starts the
 * timer, adds the carousel to the layout and checks the login state; OnDisappearing stops the
 * timer. A tap awaits LoginAnonUser and passes its result to HandleLoginResult, which on success
 * calls CheckUserLoggedInAndExit. That method sends "startApp" once a user is logged in.
 */
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using bridavel.Extras;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginToAppModal : ContentPage
    {
        /// <summary>
        /// Makes the first call to CheckUserLoggedInAndExit return without checking. The
        /// constructor never calls it, so in practice the check in the first OnAppearing is the one
        /// skipped.
        /// </summary>
        bool bIgnoreFirstCheck = true;
        /// <summary>
        /// Set when the skip label is tapped and cleared at the end of HandleLoginResult, so taps
        /// during a login in progress are ignored.
        /// </summary>
        bool bPressed;
        IProgressDialog dialog;
        CarouselViewControl myCarousel;
        FrontMainViewModel myCarouselViewModel;
        List<tickerItem> tickerPosts;
        MyTimer fiveSecondTimer;
        /// <summary>
        /// Last position the timer moved to; OnFiveSecondPassed compares it with the carousel's
        /// position to detect a manual swipe.
        /// </summary>
        int currentPos;

        public LoginToAppModal()
        {
            InitializeComponent();
            myCarousel = null;
            myCarouselViewModel = null;

            tickerPosts = new List<tickerItem>();
            tickerItem ti1 = new tickerItem();
            ti1.id = 1;
            ti1.title = string.Empty;
            ti1.imageUrl = "frontscreenappimage1.jpg";
            tickerPosts.Add(ti1);
            tickerItem ti2 = new tickerItem();
            ti2.id = 2;
            ti2.title = string.Empty;
            ti2.imageUrl = "frontscreenappimage2.jpg";
            tickerPosts.Add(ti2);
            tickerItem ti3 = new tickerItem();
            ti3.id = 3;
            ti3.title = string.Empty;
            ti3.imageUrl = "frontscreenappimage3.jpg";
            tickerPosts.Add(ti3);
            setupBackgroundImage();

            App.bShowingLogin = true;
            bPressed = false;
            currentPos = 0;
            if (fiveSecondTimer == null)
            {
                // Fires every 5.5 seconds while running; OnAppearing starts it and OnDisappearing
                // stops it.
                fiveSecondTimer = new MyTimer(TimeSpan.FromMilliseconds(5500), new Action(OnFiveSecondPassed), true);
            }
            bIgnoreFirstCheck = true;

            var skipTapRec = new TapGestureRecognizer();
            // Shows the progress dialog, awaits the anonymous login, then hands the returned
            // string to HandleLoginResult.
            skipTapRec.Tapped += async (object s, EventArgs e) =>
            {
                if (bPressed)
                {
                    return;
                }
                bPressed = true;
                showPleaseWait();
                string resultString = await App.ParseMethods.LoginAnonUser();
                await this.HandleLoginResult(resultString);
            };
            this.skipLabel.GestureRecognizers.Add(skipTapRec);

            // On iOS the top safe-area inset becomes topStack's padding and the other insets pad
            // the page. For example, a top of 44 and bottom of 34 gives topStack a top padding of
            // 44 and the page a bottom padding of 34. With no top inset, a fixed 20 is used.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness safeArea = DependencyService.Get<IHelperClasses>().SafeArea();
                if (safeArea.Top > 0)
                {
                    this.topStack.Padding = new Thickness(0, safeArea.Top, 0, 0);
                    safeArea.Top = 0;
                    base.Padding = safeArea;
                }
                else
                {
                    this.topStack.Padding = new Thickness(0, 20, 0, 0);
                }
            }
        }

        void OnFiveSecondPassed()
        {
            if (myCarousel != null)
            {
                // A differing position means the user swiped, so auto-advance stops until the next
                // OnAppearing starts the timer again.
                if (myCarousel.Position != currentPos)
                {
                    fiveSecondTimer?.Stop();
                    return;
                }
                int nextPos = myCarousel.Position + 1;
                // Wraps to the first image: with 3 posts, position 2 gives 3, which equals Count,
                // so it becomes 0.
                if (nextPos == tickerPosts.Count)
                {
                    nextPos = 0;
                }
                myCarousel.Position = nextPos;
                currentPos = nextPos;
            }
        }

        /// <summary>
        /// Creates the view model and the carousel only once and reuses them afterwards. Every call
        /// with a non-empty list adds myCarousel to imageStack's children.
        /// </summary>
        void setupBackgroundImage()
        {
            if ((tickerPosts != null) && (tickerPosts.Count > 0))
            {
                // setup the carousel
                if (myCarouselViewModel == null)
                {
                    myCarouselViewModel = new FrontMainViewModel(tickerPosts, Navigation);
                }
                if (myCarousel == null)
                {
                    myCarousel = new CarouselViewControl();
                    myCarousel.Margin = new Thickness(0);
                    myCarousel.ItemsSource = myCarouselViewModel.MyItemsSource;
                    myCarousel.ShowArrows = true;
                    myCarousel.ShowIndicators = false;
                    myCarousel.IndicatorsTintColor = Color.Black;
                    myCarousel.IndicatorsShape = IndicatorsShape.Square;
                    myCarousel.CurrentPageIndicatorTintColor = Color.White;
                    myCarousel.PositionSelectedCommand = myCarouselViewModel.MyCommand;
                    myCarousel.InterPageSpacing = 20;
                    myCarousel.Orientation = CarouselViewOrientation.Horizontal;
                    myCarousel.IsSwipeEnabled = true;
                    myCarousel.HorizontalOptions = LayoutOptions.FillAndExpand;
                    myCarousel.VerticalOptions = LayoutOptions.FillAndExpand;
                    
                    myCarousel.PositionSelected += new EventHandler<PositionSelectedEventArgs>(Handle_PositionSelected);
                    this.imageStack.Children.Add(myCarousel);
                }
                else
                {
                    this.imageStack.Children.Add(myCarousel);
                }
            }
        }
        
        void Handle_PositionSelected(object sender, PositionSelectedEventArgs e)
        {

        }

        /// <summary>
        /// A null result means success; any non-null string gets the same generic alert. bPressed
        /// is reset on every path, so the label can be tapped again.
        /// </summary>
        async Task HandleLoginResult(string resultString)
        {
            if (resultString == null)
            {
                // login success
                Extras.CookSettings.UserId = App.ParseMethods.getParseUserID();
                TodoItemManager.bSyncEverything = true;

                hidePleaseWait();

                if (App.ParseMethods.IsUserLoggedIn())
                {
                    CheckUserLoggedInAndExit();
                }
                else
                {
                    // show error
                    await base.DisplayAlert(AppResources.Error_Message, "An unknown error occured, please try again", AppResources.OK);
                    // Closes this modal page after the alert when login returned no error but no
                    // user is logged in.
                    await Navigation.PopModalAsync();
                }
            }
            else
            {
                await base.DisplayAlert(AppResources.Error_Message, "An unknown error occured, please try again", AppResources.OK);
                hidePleaseWait();
            }
            bPressed = false;
        }

        /// <summary>
        /// Runs the check on the main thread. If a user is logged in, it waits 100 ms, sends
        /// "refreshDisplay" on Android only, clears App.bShowingLogin and sends "startApp" from
        /// App.appReference.
        /// </summary>
        void CheckUserLoggedInAndExit()
        {
            if (bIgnoreFirstCheck == true)
            {
                bIgnoreFirstCheck = false;
                return;
            }

            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (App.ParseMethods.IsUserLoggedIn())
                {
                    await Task.Delay(100);
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            MessagingCenter.Send(this, "refreshDisplay", "none");
                            break;
                        default:
                            break;
                    }
                    App.bShowingLogin = false;
                    MessagingCenter.Send (App.appReference, "startApp");
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Restarts auto-advance that OnDisappearing or a swipe stopped.
            fiveSecondTimer?.Start();
            setupBackgroundImage();
            CheckUserLoggedInAndExit();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            fiveSecondTimer?.Stop();
        }

        async void OnSignUpClicked(object sender, EventArgs e)
        {
            // StartupStyle is set to NotShowing on the pushed page.
            await Navigation.PushModalAsync(new bridavel.Login.SignUpPage() { StartupStyle = RecipePageStartupStyle.NotShowing });
        }

        async void OnLoginClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new bridavel.Login.ParseLoginPage() { StartupStyle = RecipePageStartupStyle.NotShowing });
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so it cannot dismiss this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// The cancel action hides the dialog.
        /// </summary>
        void showPleaseWait()
        {
            var config = new ProgressDialogConfig()
                .SetTitle(AppResources.Please_Wait)
                .SetIsDeterministic(false)
                .SetMaskType(MaskType.None)
                .SetCancel(onCancel: hidePleaseWait);
            // Hides any dialog still showing before a new one is created, so only one is visible
            // at a time.
            hidePleaseWait();
            dialog = UserDialogs.Instance.Progress(config);
            dialog.Show();
        }
        void hidePleaseWait()
        {
            // The dialog field is kept after hiding, so this check runs against the last dialog
            // created.
            if ((dialog != null) && (dialog.IsShowing))
            {
                dialog.Hide();
            }
        }
    }
}
