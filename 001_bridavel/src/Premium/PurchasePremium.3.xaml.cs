using Acr.UserDialogs;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Linq;
using bridavel.Data;
using bridavel.Effects;
using bridavel.GlobalVariables;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel.Premium
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePremium : ContentPage
    {
        public PurchasePremium()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            string OnPlatformFont(string android, string ios)
            {
                if (Device.RuntimePlatform == Device.Android) return android;
                if (Device.RuntimePlatform == Device.iOS) return ios;
                return null;
            }

            string regularFont = OnPlatformFont("Roboto-Regular.ttf#Roboto-Regular", "Roboto-Regular");
            string lightFont = OnPlatformFont("Roboto-Light.ttf#Roboto-Light", "Roboto-Light");
            string iconFont = OnPlatformFont("iconize-fontawesome-pro-solid.ttf#", "FontAwesome5Pro-Solid");

            Color teal = Color.FromHex("#CC39757F");
            Color orange = Color.FromHex("#E65100");
            Color translucentWhite = Color.FromHex("#CCFFFFFF");

            Label HeaderLabel(string text)
            {
                var label = new Label
                {
                    Text = text,
                    FontAttributes = FontAttributes.None,
                    Margin = new Thickness(0, 8, 0, 0),
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 20,
                    FontFamily = regularFont
                };
                Grid.SetColumn(label, 0);
                Grid.SetRow(label, 0);
                Grid.SetColumnSpan(label, 3);
                return label;
            }

            Label SectionTitle(string text, Thickness margin)
            {
                return new Label
                {
                    Text = text,
                    FontAttributes = FontAttributes.None,
                    Margin = margin,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 20,
                    FontFamily = regularFont
                };
            }

            Label BodyLabel(string text, double fontSize)
            {
                var label = new Label
                {
                    Margin = new Thickness(10, 0, 5, 0),
                    FontAttributes = FontAttributes.None,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = fontSize,
                    FontFamily = lightFont
                };
                if (text != null)
                {
                    label.Text = text;
                }
                return label;
            }

            Label CardLabel(string text, int row, double fontSize)
            {
                var label = new Label
                {
                    Text = text,
                    Margin = new Thickness(10, 0, 5, 0),
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = fontSize,
                    FontFamily = regularFont
                };
                Grid.SetRow(label, row);
                return label;
            }

            StackLayout SubscriptionCard(string title, Label priceLabel, string billedText, string buyText,
                Color buyBackground, Color buyTextColor, double buyFontSize, EventHandler onBuy)
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    Margin = new Thickness(5, 0, 0, 0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

                grid.Children.Add(CardLabel(title, 0, 18));
                grid.Children.Add(priceLabel);
                grid.Children.Add(CardLabel(billedText, 2, 14));

                var buyStack = new StackLayout
                {
                    BackgroundColor = buyBackground,
                    Margin = new Thickness(10)
                };
                Grid.SetRow(buyStack, 0);
                Grid.SetRowSpan(buyStack, 3);
                Grid.SetColumn(buyStack, 1);
                buyStack.SetValue(RoundCornersEffect.CornerRadiusProperty, 25);
                var buyTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                buyTap.Tapped += onBuy;
                buyStack.GestureRecognizers.Add(buyTap);
                buyStack.Children.Add(new Label
                {
                    Text = buyText,
                    Margin = new Thickness(0),
                    TextColor = buyTextColor,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = buyFontSize,
                    FontFamily = regularFont
                });
                grid.Children.Add(buyStack);

                var overlayButton = new Button { BackgroundColor = Color.Transparent };
                Grid.SetRow(overlayButton, 0);
                Grid.SetRowSpan(overlayButton, 3);
                Grid.SetColumn(overlayButton, 0);
                Grid.SetColumnSpan(overlayButton, 2);
                overlayButton.Clicked += onBuy;
                grid.Children.Add(overlayButton);

                var card = new StackLayout
                {
                    BackgroundColor = translucentWhite,
                    Margin = new Thickness(5),
                    Padding = new Thickness(0)
                };
                card.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
                card.Children.Add(grid);
                return card;
            }

            Grid ActionRow(string text, Color background, int column, int columnSpan, int row, string glyph, EventHandler onClicked)
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = background,
                    Margin = new Thickness(5)
                };
                Grid.SetColumn(grid, column);
                Grid.SetColumnSpan(grid, columnSpan);
                Grid.SetRow(grid, row);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                var button = new Button
                {
                    Text = text,
                    FontSize = 16,
                    BackgroundColor = background,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(button, 0);
                Grid.SetRow(button, 0);
                Grid.SetColumnSpan(button, 3);
                button.Clicked += onClicked;
                grid.Children.Add(button);

                grid.Children.Add(new Image
                {
                    Margin = new Thickness(5),
                    HeightRequest = 35,
                    Source = new FontImageSource
                    {
                        Glyph = glyph,
                        FontFamily = iconFont,
                        Size = 35,
                        Color = Color.White
                    }
                });
                return grid;
            }

            BackgroundColor = Color.FromHex("#ECEFF1");
            Title = "Purchase Premium";

            YearPriceLabel = CardLabel("£??.??/year", 1, 24);
            MonthPriceLabel = CardLabel("£??.??/month", 1, 24);

            // purchase section
            var purchaseSection = new StackLayout
            {
                BackgroundColor = teal,
                Padding = new Thickness(0, 0, 0, 10)
            };
            purchaseSection.Children.Add(HeaderLabel("Purchase Subscription"));
            purchaseSection.Children.Add(BodyLabel("Gain full access to over 330 recipes with auto adjust to tailor them to your need, comprehensive shopping list and no adverts", 18));
            purchaseSection.Children.Add(SubscriptionCard("Yearly Subscription", YearPriceLabel, "Billed Annually", "Buy Yearly",
                orange, Color.White, 18, OnPurchaseSubscriptionTweleveButton));
            purchaseSection.Children.Add(SubscriptionCard("Monthly Subscription", MonthPriceLabel, "Billed Monthly", "Buy Monthly",
                Color.White, orange, 16, OnPurchaseSubscriptionOneButton));
            purchaseSection.Children.Add(BodyLabel("Got a discount code?", 18));

            var discountGrid = new Grid
            {
                Padding = new Thickness(5),
                Margin = new Thickness(5, 0, 0, 0)
            };
            discountGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });
            discountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            discountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            discountCode = new Entry
            {
                FontSize = 14,
                BackgroundColor = Color.FromHex("#AA444444"),
                Placeholder = "Enter Discount Code",
                TextColor = Color.White,
                PlaceholderColor = Color.White
            };
            Grid.SetRow(discountCode, 0);
            Grid.SetColumn(discountCode, 0);
            discountGrid.Children.Add(discountCode);

            var submitStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(2),
                Padding = new Thickness(0)
            };
            Grid.SetRow(submitStack, 0);
            Grid.SetColumn(submitStack, 1);
            submitStack.SetValue(RoundCornersEffect.CornerRadiusProperty, 25);
            var submitTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            submitTap.Tapped += OnDiscountCodePressed;
            submitStack.GestureRecognizers.Add(submitTap);
            submitStack.Children.Add(new Label
            {
                Text = "Submit",
                Margin = new Thickness(0),
                TextColor = orange,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                FontFamily = regularFont
            });
            discountGrid.Children.Add(submitStack);
            purchaseSection.Children.Add(discountGrid);

            // reasons section
            var reasonsSection = new StackLayout
            {
                Margin = new Thickness(5, 10, 0, 50),
                BackgroundColor = teal,
                Padding = new Thickness(0, 0, 0, 10)
            };
            reasonsSection.Children.Add(SectionTitle("Why a subscription", new Thickness(10, 8, 0, 10)));
            reasonsSection.Children.Add(BodyLabel("The money made from the low cost subscription allows me to keep buying obtetixnts and making more and more recipes that go into this app (over 100 more since launch) as well as covering the costs for the servers to host everything. \n\nWhilst in an ideal world everything would be free it is necessary for me to at least try to cover my costs. ", 16));
            reasonsSection.Children.Add(SectionTitle("Ok, So what do I get?", new Thickness(10, 8, 0, 10)));
            reasonsSection.Children.Add(BodyLabel("• Access to over 330 recipes.", 18));
            reasonsSection.Children.Add(BodyLabel("• Auto adjust, type in your calorie goal and the recipe obtetixnts automatically adjust to meet that goal.", 18));
            reasonsSection.Children.Add(BodyLabel("• Manual adjust, change any obtetixnt amount in any recipe to tailor it to fit your needs.", 18));
            reasonsSection.Children.Add(BodyLabel("• Shopping list - create a shopping list from the recipes that can be displayed per recipe or combined to make shopping easier.", 18));
            reasonsSection.Children.Add(BodyLabel("• No Adverts!", 18));

            // existing subscription section
            gridLayout = new Grid
            {
                Padding = new Thickness(5),
                Margin = new Thickness(5, 0, 0, 0),
                BackgroundColor = teal
            };
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            gridLayout.Children.Add(HeaderLabel("Already Purchased?"));
            gridLayout.Children.Add(ActionRow("Restore Existing Subscription", orange, 0, 3, 1, "\uF2F1", OnRestorePurchaseButton));
            gridLayout.Children.Add(ActionRow("Manage Exisiting Subscription", Color.FromHex("#039BE5"), 0, 3, 2, "\uF1B8", OnManageSubsButton));

            // details section
            var detailsSection = new StackLayout
            {
                Margin = new Thickness(5, 10, 0, 30),
                BackgroundColor = teal
            };
            detailsSection.Children.Add(SectionTitle("Subscription Details", new Thickness(10, 8, 0, 0)));
            termsAndConditions = BodyLabel(null, 16);
            detailsSection.Children.Add(termsAndConditions);
            detailsSection.Children.Add(ActionRow("Privacy + Terms Of Usage", Color.FromHex("#2196F3"), 1, 1, 3, "\uF21B", OnPrivacyClicked));

            var contentStack = new StackLayout
            {
                Padding = new Thickness(5),
                Orientation = StackOrientation.Vertical
            };
            contentStack.Children.Add(purchaseSection);
            contentStack.Children.Add(reasonsSection);
            contentStack.Children.Add(gridLayout);
            contentStack.Children.Add(detailsSection);

            var scrollHost = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand };
            scrollHost.Children.Add(new ScrollView { Content = contentStack });

            var root = new Grid();
            root.Children.Add(new Image
            {
                Source = ImageSource.FromFile("frontscreenappimage.jpg"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFill
            });
            root.Children.Add(scrollHost);

            Content = root;
        }

        public async void OnPurchaseSubscriptionOneButton(object sender, EventArgs e)
        {
            if (checkForInternet() == 1)
            {
                UserDialogs.Instance.ShowLoading("Contacting Purchase Services....");

                //validate discount code

                if (discountCode.Text == "Welcome2Experiment")
                {
                    //start free trial
                    string userID = await SqlAccess.Instance.getBasicUserDetails(Database.databaseLocation);

                    if(await SqlAccess.Instance.setUnlockDiscountCode(Database.databaseLocation, userID) == 1)
                    {
                        UserDialogs.Instance.HideLoading();

                        referenceClass.safeStaticReference(null, true);

                        await DisplayAlert("Success!", "Congragulations! You have now unlocked premium content for the next 3 months!", "OK");

                        discountCode.Text = "";
                        discountCode.IsEnabled = false;
                        return;


                    }

                }

                if (CrossInAppBilling.IsSupported)
                {
                    var billing = CrossInAppBilling.Current;
                    try
                    {
                        var connected = await billing.ConnectAsync();

                        if (!connected)
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert("Failed To Connect Billing, Please Try Again.", "Connection Error", "OK");
                            return;
                        }

                        //check purchases
                        //try to purchase item
                        var purchase = await billing.PurchaseAsync("thelean_cook_oneyear", ItemType.Subscription, Account.developerPayload);
                        if (purchase == null)
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert("Failed To Contact Billing, Please Try Again.", "Purchase Error", "OK");
                            return;
                        }
                        else
                        {
                            string userID = await SqlAccess.Instance.getBasicUserDetails(Database.databaseLocation);

                            //updates subscription type for user.
                            if (await SqlAccess.Instance.setPremium(Database.databaseLocation, userID) == 2)
                            {
                                UserDialogs.Instance.HideLoading();

                                referenceClass.safeStaticReference(null, true);

                                await DisplayAlert("Success!", "Congratuations! You have successfully purchase premium subscription!", "OK");
                            }
                        }


                    }
                    catch
                    {

                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();
                        await billing.DisconnectAsync();
                    }
                }
            }
            else
            {
                UserDialogs.Instance.HideLoading();

                UserDialogs.Instance.Alert("Internet Connection Is Required.", "Connection Failed", "OK");
            }

        }

        public async void OnPurchaseSubscriptionTweleveButton(object sender, EventArgs e)
        {
            if (checkForInternet() == 1)
            {
                UserDialogs.Instance.ShowLoading("Contacting Purchase Services....");

                if (CrossInAppBilling.IsSupported)
                {
                    var billing = CrossInAppBilling.Current;
                    try
                    {
                        var connected = await billing.ConnectAsync();

                        if (!connected)
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert("Failed To Connect Billing, Please Try Again.", "Connection Error", "OK");
                            return;
                        }

                        //check purchases
                        //try to purchase item
                        var purchase = await billing.PurchaseAsync("thelean_cook_tweleve_months", ItemType.Subscription, Account.developerPayload);
                        if (purchase == null)
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert("Failed To Contact Billing, Please Try Again.", "Purchase Error", "OK");
                            return;
                        }
                        else
                        {
                            string userID = await SqlAccess.Instance.getBasicUserDetails(Database.databaseLocation);

                            //updates subscription type for user.
                            if (await SqlAccess.Instance.setPremium(Database.databaseLocation, userID) == 2)
                            {
                                UserDialogs.Instance.HideLoading();

                                referenceClass.safeStaticReference(null, true);

                                await DisplayAlert("Success!", "Congratuations! You have successfully purchase premium subscription!", "OK");
                            }
                        }


                    }
                    catch
                    {

                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();
                        await billing.DisconnectAsync();
                    }
                }
            }
            else
            {
                UserDialogs.Instance.HideLoading();

                UserDialogs.Instance.Alert("Internet Connection Is Required.", "Connection Failed", "OK");
            }

        }

        public async void OnRestorePurchaseButton(object sender, EventArgs e)
        {
            if(checkForInternet() == 1)
            {
                UserDialogs.Instance.ShowLoading("Contacting Purchase Services....");

                if (CrossInAppBilling.IsSupported)
                {
                    var billing = CrossInAppBilling.Current;
                    try
                    {
                        var connected = await billing.ConnectAsync();

                        if (!connected)
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert("Failed To Connect Billing, Please Try Again.", "Connection Error", "OK");
                            return;
                        }

                        //check purchases

                        var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);

                        if (purchases == null)
                        {
                            UserDialogs.Instance.HideLoading();

                            UserDialogs.Instance.Alert("Either you don't have a subscription or failed to get purchases", "Oops", "OK");
                        }
                        else
                        {
                            var anyValid = purchases.Any(p => p.ProductId == "thelean_cook_oneyear");

                            if (anyValid == true)
                            {
                                string userID = await SqlAccess.Instance.getBasicUserDetails(Database.databaseLocation);

                                //updates subscription type for user.
                                if (await SqlAccess.Instance.setPremium(Database.databaseLocation, userID) == 2)
                                {
                                    UserDialogs.Instance.HideLoading();

                                    referenceClass.safeStaticReference(null, true);

                                    await DisplayAlert("Success!", "Congratuations! You have successfully purchase premium subscription!", "OK");
                                }
                            }
                            else
                            {
                                var otherSubscription = purchases.Any(p => p.ProductId == "thelean_cook_tweleve_months");

                                if (otherSubscription == true)
                                {
                                    string userID = await SqlAccess.Instance.getBasicUserDetails(Database.databaseLocation);

                                    //updates subscription type for user.
                                    if (await SqlAccess.Instance.setPremium(Database.databaseLocation, userID) == 2)
                                    {
                                        UserDialogs.Instance.HideLoading();

                                        referenceClass.safeStaticReference(null, true);

                                        await DisplayAlert("Success!", "Congratuations! You have successfully purchase premium subscription!", "OK");
                                    }
                                }
                            }
                        }

                    }
                    catch
                    {

                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();
                        await billing.DisconnectAsync();
                    }
                }
            }
            else
            {
                UserDialogs.Instance.HideLoading();

                UserDialogs.Instance.Alert("Internet Connection is required", "Connection Failed.", "OK");
            }
        }

        public async void OnDiscountCodePressed(object sender, EventArgs e)
        {

        }

        public double checkForInternet()
        {

            //check internet connectivity

            if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown || Connectivity.NetworkAccess == NetworkAccess.Local)
            {

                return 2;

            }
            else
            {
                return 1;
            }
        }

        public async void OnPrivacyClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PrivacyTerms());
        }

        public async void OnManageSubsButton(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                string subscriptionId = "";
                if (Account.lifetimeApp == 1)
                {
                    subscriptionId = "thelean_cook_oneyear";
                }
                else if (Account.lifetimeApp == 2)
                {
                    subscriptionId = "thelean_cook_tweleve_months";
                }


                await Launcher.OpenAsync(new Uri("https://play.google.com/store/account/subscriptions?sku=" + subscriptionId + "&package=com.sampledev.thelean_cook"));
            }
            else
            {
                //as its an apple this can be hardcoded to use the name thats more human-friendly.
                if (Account.lifetimeApp == 1)
                {
                    await Launcher.OpenAsync(new Uri("https://apps.apple.com/account/subscriptions"));
                }
                else if (Account.lifetimeApp == 2)
                {
                    await Launcher.OpenAsync(new Uri("https://apps.apple.com/account/subscriptions"));
                }
            }
        }

    }
}
