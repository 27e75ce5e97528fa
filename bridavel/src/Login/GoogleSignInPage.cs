/*
 * The base page of the login and sign-up pages; on Android GoogleSignInPageRenderer renders it and
 * runs the Google and Facebook sign-in they ask for.
 */
using Xamarin.Forms;

namespace bridavel
{
    public class GoogleSignInPage : ContentPage
    {
    }
}
