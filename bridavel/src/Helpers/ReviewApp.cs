/*
 * Decides when to ask the user for an app store review, and sends them to the right store.
 * CheckReviewStatus keeps a launch counter in CookSettings, resets it when the app version code
 * changes, and acts only on the call where the counter equals the threshold. On that call it opens
 * the review through LinkToReview on iOS. On Android it walks the user through two alerts that
 * lead to the review, a help page or a later retry. LinkToReview chooses between the native iOS
 * review, store URIs and web fallbacks.
 */
using System;

using Xamarin.Forms;

using bridavel.Recipes;
using bridavel.Extras;

namespace bridavel.Helpers
{
    class ReviewApp
    {
        /// <summary>
        /// Meant to be called with the page that will host any alerts; being async void, callers
        /// cannot await it or catch its exceptions.
        /// </summary>
        public async void CheckReviewStatus(Page currentPage)


        {
            // A new version code restarts the count, so each release gets its own prompt;
            // TimesRunThreshold is not reset here, so a raised threshold carries over to later
            // versions.
            if (CookSettings.VersionRun != DependencyService.Get<IInfoService>().AppVersionCodeNumber)
            {
                CookSettings.VersionRun = DependencyService.Get<IInfoService>().AppVersionCodeNumber;
                CookSettings.TimesRun = 0;
            }

            // With a threshold of 50: calls at counts 0 to 49 only increment, at 50 the prompt
            // runs and the count becomes 51, and from then on the middle branch returns, so the
            // prompt shows once per version unless the count is reset.
            if (CookSettings.TimesRun < CookSettings.TimesRunThreshold)
            {
                CookSettings.TimesRun += 1;
                return;
            }
            else if (CookSettings.TimesRun > CookSettings.TimesRunThreshold)
            {
                return;
            }
            else
            {
                // Incremented before any await, so a second call made while the dialogs are open
                // sees the count above the threshold and returns.
                CookSettings.TimesRun += 1;

                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:

                        await LinkToReview(currentPage, false);




                        break;

                    case Device.Android:

                        // Declining leads to a second question; accepting the help offer leaves
                        // the count above the threshold, so no further prompt appears for this
                        // version.
                        if (await currentPage.DisplayAlert(AppResources.Like_The_App, AppResources.Reason_To_Review, AppResources.Sure, AppResources.Not_Now))
                        {
                            // onwards to google play store review
                            await LinkToReview(currentPage, false);
                        }
                        else
                        {
                            // we simply ask if they want to be contacted as if they do then its a warm lead for us to convert
                            if (await currentPage.DisplayAlert(AppResources.Having, AppResources.Issues_Need_Help, AppResources.Yes_Please, AppResources.Just_Busy))
                            {
                                await currentPage.Navigation.PushModalAsync(new BrowserPage(AppResources.Help_Contact, "http://www.cookingapp.example"));
                            }
                            else
                            {
                                // if busy we simply increase threshold and show this again later letting them use the app more
                                CookSettings.TimesRun = 0;
                                // Count 0 with threshold 50 brings the prompt back after 50 more
                                // calls.
                                CookSettings.TimesRunThreshold = 50;
                            }
                        }


                        break;
                }
            }
        }

        /// <summary>
        /// bForceURL makes iOS skip the native review and open the store URL instead; Android
        /// ignores it.
        /// </summary>
        public async System.Threading.Tasks.Task LinkToReview(Page currentPage, Boolean bForceURL)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:

                    // When the info service reports checkSystemVersionIOS103 as false, the native
                    // review is not used and the URL path is forced.
                    if (!DependencyService.Get<IInfoService>().checkSystemVersionIOS103)
                    {
                        bForceURL = true;
                    }

                    if (bForceURL)
                    {
                        try
                        {
                            // If opening the store URI throws, the store page is shown inside the
                            // app's BrowserPage instead.
                            Device.OpenUri(new Uri("itms-apps://itunes.apple.com/app/idAPP_STORE_ID?action=write-review"));
                        }
                        catch
                        {
                            await currentPage.Navigation.PushModalAsync(new BrowserPage("iTunes", "https://itunes.apple.com/gb/app/idAPP_STORE_ID?mt=8"));
                        }
                    }
                    else
                    {
                        DependencyService.Get<IInfoService>().showNativeReview();
                    }

                    break;
                case Device.Android:

                    try
                    {
                        // The market URI is tried first; if it throws, the https Play Store page
                        // is opened, and an exception from that second call is not caught here.
                        Device.OpenUri(new Uri("market://details?id=ANDROID_PACKAGE_ID"));
                    }
                    catch
                    {
                        Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=ANDROID_PACKAGE_ID&hl=en_GB"));
                    }

                    break;
            }


        }
    }
}
