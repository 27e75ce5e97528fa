/*
 * Runs Google and Facebook sign-in for the shared app's login and sign-up pages and reports the
 * outcome to whichever page asked. A page sends a sign-in request through MessagingCenter, and the
 * renderer records the sender in WhichReturn and starts that provider's flow. The provider's
 * answer comes back through MainActivity's ActivityResult event for Google, or through the
 * Facebook callback manager. It is then stored in a field and re-posted as a message to this
 * renderer. The async handler turns it into a Firebase credential, calls
 * ParseStorage.Default.LoginUserAsync and sends the returned string, or an error message, to the
 * recorded page as "loginresult".
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Auth;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Firebase.Auth;
using bridavel;
using bridavel.Login;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Gms.Auth.Api.Auth;
using static Android.Gms.Common.Apis.GoogleApiClient;
using System.Net;
using System.IO;
using Org.Json;
using Firebase.Storage;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using bridavel.Droid;
using static Xamarin.Forms.Application;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using System.Threading;
using static bridavel.Droid.ParseStorage;
using Android.Graphics;

[assembly: ExportRenderer(typeof(GoogleSignInPage), typeof(GoogleSignInPageRenderer))]
namespace bridavel.Droid
{
    /// <summary>
    /// Implements GraphRequest.ICallback so the Graph profile request started in GetProfileInfo
    /// reports back through OnCompleted.
    /// </summary>
    public class GoogleSignInPageRenderer : PageRenderer, GraphRequest.ICallback
    {
        /// <summary>
        /// Set by ActivityResultListener just before it posts "GoogleResult"; HandleGoogleResult
        /// reads it.
        /// </summary>
        public GoogleSignInResult GoogleResult;

        /// <summary>
        /// Set in the Facebook success handler before "FacebookResult" is posted;
        /// HandleFacebookResult treats null as an unknown error.
        /// </summary>
        public LoginResult FacebookResult;
        /// <summary>
        /// Client behind the current Google sign-in intent; replaced on each GoogleSignIn and
        /// stopped and cleared on detach or dispose.
        /// </summary>
        GoogleApiClient mGoogleApiClient;
        /// <summary>
        /// Each GetProfileInfo call replaces it, so OnCompleted always completes the most recent
        /// lookup.
        /// </summary>
        TaskCompletionSource<string> taskCompletionSource;
        /// <summary>
        /// Auto-manage id passed to EnableAutoManage; incremented after every Google sign-in so
        /// each new client gets a fresh id.
        /// </summary>
        int googleSigninId;
        /// <summary>
        /// Markers stored in WhichReturn: 1 routes results to App.myLoginPage and 2 to
        /// App.mySignUpPage. Each request handler overwrites WhichReturn, so the page that asked
        /// last receives the next result.
        /// </summary>
        private static int LoginPage = 1;
        private static int SignUpPage = 2;
        int WhichReturn = LoginPage;


        /// <summary>
        /// No Google client exists until the first Google sign-in request.
        /// </summary>
        public GoogleSignInPageRenderer(Context context) : base(context)
        {
            mGoogleApiClient = null;
            googleSigninId = 0;
        }


        /// <summary>
        /// After base disposal, stops and disconnects a Google client that is still present; if
        /// OnDetachedFromWindow already ran, the client is null and this does nothing. Exceptions
        /// during teardown are swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
                if (mGoogleApiClient != null)
                {
                    var activity = (MainActivity)Context;
                    mGoogleApiClient.StopAutoManage(activity);
                    mGoogleApiClient.Disconnect();
                    mGoogleApiClient = null;
                }
            }
            catch (System.Exception)
            {
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Page> e)
        {
            base.OnElementChanged(e);

            // A null Element means the renderer is leaving its page, so no listeners are added.
            if (Element == null)
            {
                return;
            }
            try
            {
                // An exception while subscribing is swallowed, leaving the page without sign-in
                // handlers.
                SetupListeners();
            }
            catch (Exception)
            {
            }

        }

        void SetupListeners()
        {
            // Login and sign-up pages send the same two messages; the sender type alone decides
            // WhichReturn before the flow starts.
            MessagingCenter.Subscribe<bridavel.Login.ParseLoginPage>(this, "GoogleSignInRequest", (sender) =>
            {
                WhichReturn = LoginPage;
                GoogleSignIn();
            });
            MessagingCenter.Subscribe<bridavel.Login.ParseLoginPage>(this, "FacebookSignInRequest", (sender) =>
            {
                WhichReturn = LoginPage;
                FacebookSignIn();
            });
            MessagingCenter.Subscribe<bridavel.Login.SignUpPage>(this, "GoogleSignInRequest", (sender) =>
            {
                WhichReturn = SignUpPage;
                GoogleSignIn();
            });
            MessagingCenter.Subscribe<bridavel.Login.SignUpPage>(this, "FacebookSignInRequest", (sender) =>
            {
                WhichReturn = SignUpPage;
                FacebookSignIn();
            });
            // The renderer also listens to messages it posts itself, which moves result handling
            // out of the provider callbacks into these async handlers.
            MessagingCenter.Subscribe<GoogleSignInPageRenderer>(this, "GoogleResult", async (sender) =>
            {
                await HandleGoogleResult();
            });
            MessagingCenter.Subscribe<GoogleSignInPageRenderer>(this, "FacebookResult", async (sender) =>
            {
                await HandleFacebookResult();
            });
        }

        async Task HandleFacebookResult()
        {
            // With no stored Facebook result, the requesting page gets a generic error and nothing
            // is sent to Firebase.
            if (FacebookResult == null)
            {
                if(WhichReturn == LoginPage)
                {
                    MessagingCenter.Send<ParseLoginPage, string>(App.myLoginPage, "loginresult", "Unknown error. Please try again");
                    return;
                }
                else
                {
                    MessagingCenter.Send<SignUpPage, string>(App.mySignUpPage, "loginresult", "Unknown error. Please try again");
                    return;
                }
            }

            try
            {
                var token = FacebookResult.AccessToken;

                // The Facebook access token string becomes the Firebase credential that
                // LoginUserAsync signs in with.
                Firebase.Auth.AuthCredential credential = Firebase.Auth.FacebookAuthProvider.GetCredential(token.Token);
                var result = await ParseStorage.Default.LoginUserAsync(credential);
                // The profile email is fetched after the Firebase login. When LoginUserAsync
                // returned null and an email came back (a failed profile request gives an empty
                // one), the account email is changed before the page is told.
                var email = await GetProfileInfo();
                if(result == null && !string.IsNullOrEmpty(email))
                    await ParseStorage.Default.ChangeEmailAddress(email);


                if (WhichReturn == LoginPage)
                {
                    // The page receives the login call's string unchanged, null included.
                    MessagingCenter.Send<ParseLoginPage, string>(App.myLoginPage, "loginresult", result);
                }
                else
                {
                    MessagingCenter.Send<SignUpPage, string>(App.mySignUpPage, "loginresult", result);
                }
            }
            catch (System.Exception e)
            {
                // An exception from the credential, the login or the profile lookup is logged
                // under SIGNIN and reported to the requesting page with code 87.
                Android.Util.Log.Debug("SIGNIN", e.ToString());
                if (WhichReturn == LoginPage)
                {
                    MessagingCenter.Send<ParseLoginPage, string>(App.myLoginPage, "loginresult", "Error, please contact support code : 87");
                }
                else
                {
                    MessagingCenter.Send<SignUpPage, string>(App.mySignUpPage, "loginresult", "Error, please contact support code : 87");
                }
            }
        }

        async Task HandleGoogleResult()
        {
            // Kept for status codes the switch does not list and for 9, 11, 12 and 13, which break
            // without setting a message; the page still receives it.
            string errorMsg = "Unknown Error";
            if (GoogleResult.IsSuccess)
            {
                try
                {
                    var account = GoogleResult.SignInAccount;
                    // The ID token requested through RequestIdToken in GoogleSignIn becomes the
                    // Firebase credential; the access-token argument is null.
                    Firebase.Auth.AuthCredential credential = Firebase.Auth.GoogleAuthProvider.GetCredential(account.IdToken, null);
                    var result = await ParseStorage.Default.LoginUserAsync(credential);
                    if (WhichReturn == LoginPage)
                    {
                        MessagingCenter.Send<ParseLoginPage, string>(App.myLoginPage, "loginresult", result);
                    }
                    else
                    {
                        MessagingCenter.Send<SignUpPage, string>(App.mySignUpPage, "loginresult", result);
                    }
                }
                catch (System.Exception e)
                {
                    // Failures after a successful Google result are logged and reported with code
                    // 99.
                    Android.Util.Log.Debug("SIGNIN", e.ToString());
                    if (WhichReturn == LoginPage)
                    {
                        MessagingCenter.Send<ParseLoginPage, string>(App.myLoginPage, "loginresult", "Error, please contact support code : 99");
                    }
                    else
                    {
                        MessagingCenter.Send<SignUpPage, string>(App.mySignUpPage, "loginresult", "Error, please contact support code : 99");
                    }
                }
            }
            else
            {
                // A failed result is mapped from its status code to a user message. For example,
                // status 7 yields "Network Error" and 12501 yields "User cancelled Sign in
                // process. Please try again."
                var statusCode = GoogleResult.Status.StatusCode;
                switch (statusCode)
                {
                    case 16: //error 16 - pressed back or cancelled process
                        errorMsg = "Signin cancelled, please try again";
                        break;
                    case 17:    //error 17 - could not connect.
                        errorMsg = "Error, please contact support code : 19";
                        break;
                    case 18:    //error 18 - Sign in in progress state
                        errorMsg = "Error, please contact support code : 15";
                        break;
                    case 10:    //error 10 - availble.Access(). should not happen
                        errorMsg = "Error, please contact support code : 12";
                        break;
                    case 8:     //error 8 - internal error
                        errorMsg = "Internal Google Error, Please try again.";
                        break;
                    case 14:     //error 14 - signin interruption
                        errorMsg = "Google Sign In Interrupted, please try again.";
                        break;
                    case 5:     //error 5 - invalient account
                        errorMsg = "Invalid account, please try again with different account.";
                        break;
                    case 7:     //error 7 - Network error
                        errorMsg = "Network Error";
                        break;
                    case 6:     //error 6 - resolution required
                        errorMsg = "Error, please contact support code : 42";
                        break;
                    case GoogleSignInStatusCodes.SignInCancelled: //error 12501 - user cancelled process
                        errorMsg = "User cancelled Sign in process. Please try again.";
                        break;
                    case GoogleSignInStatusCodes.SignInFailed: //error 12500 - signin failed.
                        errorMsg = "Signin Failed. Please try again.";
                        break;
                    case CommonStatusCodes.SignInRequired: //error 4 - signin required. Login again please
                        errorMsg = "Signin required, please try again.";
                        break;
                    case 15: //error 15 - Timeout.
                        errorMsg = "Timeout";
                        break;
                    case 9: //error 9 - Developer error
                    case 11: //error 11 - warning. Shouldn't happen
                    case 12: //error 12 - Login failed, canceled or interupted. Should not happen
                    case 13: //error 13 - sign in failed because developer error or app misconfiguration
                             //if either of these error messages happen, ignore it.
                        break;
                }
                // The chosen message goes to the page recorded in WhichReturn, the same routing as
                // on success.
                if (WhichReturn == LoginPage)
                {
                    MessagingCenter.Send<ParseLoginPage, string>(App.myLoginPage, "loginresult", errorMsg);
                }
                else
                {
                    MessagingCenter.Send<SignUpPage, string>(App.mySignUpPage, "loginresult", errorMsg);

                }
            }
        }

        /// <summary>
        /// Turns the callback-based Graph request into an awaitable string: the request runs
        /// asynchronously with this renderer as its callback, and OnCompleted completes the task.
        /// It relies on AccessToken.CurrentAccessToken already being set by the Facebook login.
        /// </summary>
        public async Task<string> GetProfileInfo()
        {
            taskCompletionSource = new TaskCompletionSource<string>();
            var parameters = new Android.OS.Bundle();
            parameters.PutString("fields", "name,email,picture.type(large)");

            var client = new WebClient();
            // The path is the current user's own id, so the request reads that user's profile with
            // the fields listed above.
            var graphRequest = new GraphRequest(AccessToken.CurrentAccessToken, "/" + AccessToken.CurrentAccessToken.UserId, parameters, HttpMethod.Get, this);
            graphRequest.ExecuteAsync();

            return await taskCompletionSource.Task;
        }

        /// <summary>
        /// Starts Facebook login with public_profile and email read permissions; the outcome
        /// arrives in exactly one of the three handlers below.
        /// </summary>
        private void FacebookSignIn()
        {
            var loginManager = LoginManager.Instance;
            // Logging out first drops any cached Facebook session, so each attempt goes through a
            // fresh login and token.
            loginManager.LogOut();


            var loginCallback = new FacebookCallback<LoginResult>
            {
                HandleSuccess = loginResult =>
                {
                    // Every handler clears MainActivity.CallbackManager. While it is set,
                    // MainActivity gives every activity result to Facebook, so it must be cleared
                    // before a Google sign-in can receive its result.
                    MainActivity.CallbackManager = null;
                    FacebookResult = loginResult;
                    // Success is only stored here; the Firebase work runs in HandleFacebookResult
                    // after the message arrives.
                    MessagingCenter.Send<GoogleSignInPageRenderer>(this, "FacebookResult");
                },
                HandleCancel = () =>
                {
                    string errorMsg = "Cancelled";
                    if(WhichReturn == LoginPage)
                    {
                        MessagingCenter.Send<ParseLoginPage, string>(App.myLoginPage, "loginresult", errorMsg);
                    }
                    else
                    {
                        MessagingCenter.Send<SignUpPage, string>(App.mySignUpPage, "loginresult", errorMsg);
                    }
                    MainActivity.CallbackManager = null;
                },
                HandleError = exception =>
                {
                    // The user sees the full exception text as the message.
                    string errorMsg= exception.ToString();
                    if (WhichReturn == LoginPage)
                    {
                        MessagingCenter.Send<ParseLoginPage, string>(App.myLoginPage, "loginresult", errorMsg);
                    }
                    else
                    {
                        MessagingCenter.Send<SignUpPage, string>(App.mySignUpPage, "loginresult", errorMsg);
                    }
                    MainActivity.CallbackManager = null;
                }
            };

            // Published on MainActivity before login starts, so the login activity's result is
            // forwarded to the Facebook SDK, which then invokes loginCallback.
            MainActivity.CallbackManager = CallbackManagerFactory.Create();

            LoginManager.Instance.RegisterCallback(MainActivity.CallbackManager, loginCallback);

            LoginManager.Instance.LogInWithReadPermissions((Activity)Context, new string[] { "public_profile", "email" });
        }





        /// <summary>
        /// Builds a new Google API client and launches the Google sign-in activity with request
        /// code 9001, the only code for which MainActivity raises ActivityResult.
        /// </summary>
        void GoogleSignIn()
        {
            var activity = (MainActivity)Context;
            // The listener subscribes to MainActivity.ActivityResult in its constructor, so it is
            // attached before the sign-in activity is even started.
            var tempActivityResultListener = new ActivityResultListener(activity,this);
            //According to https://firebase.googleblog.com/2017/01/firebase-authentication-with-google-on.html
            //this if statement may not make much sense, but the Disconnect seems to be fixing a problem.
            if (mGoogleApiClient != null)
            {
                mGoogleApiClient.StopAutoManage(activity);
                mGoogleApiClient.Disconnect();
            }


            // Requests the email and an ID token for the web client id held in resources.
            var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn).RequestEmail().RequestIdToken(activity.GetString(Resource.String.default_web_client_id)).Build();


            //build the api check https://stackoverflow.com/questions/28224374/android-m-gplayservices-5-api-googleapiclient-is-deprecated
            mGoogleApiClient = new GoogleApiClient.Builder(Context).EnableAutoManage((FormsAppCompatActivity)Context, googleSigninId, new OnConnectionFailedListener())
                .AddApi(GOOGLE_SIGN_IN_API, gso).Build();


            // EnableAutoManage ties the client's connection to the activity's lifecycle under
            // googleSigninId; the sign-in intent is built from that client.
            var signInIntent = GoogleSignInApi.GetSignInIntent(mGoogleApiClient);
            ((FormsAppCompatActivity)Context).StartActivityForResult(signInIntent, 9001);

            // The next call gets a new auto-manage id, so a new client is never registered under
            // an id this renderer already used on the activity.
            googleSigninId++;
        }

        /// <summary>
        /// Connection failures are only logged; the sign-in flow gets no separate notice of them.
        /// </summary>
        public class OnConnectionFailedListener : Java.Lang.Object, IOnConnectionFailedListener
        {
            public void OnConnectionFailed(ConnectionResult result)
            {
                Android.Util.Log.Debug("GoogleSignInPageRender", "error");
            }
        }

        /// <summary>
        /// One-shot bridge from MainActivity's ActivityResult event to the renderer: it handles the
        /// first result it receives, stores the parsed Google result and posts "GoogleResult".
        /// </summary>
        class ActivityResultListener
        {
            GoogleSignInPageRenderer thisPage;
            MainActivity myActivity;

            public ActivityResultListener(MainActivity activity, GoogleSignInPageRenderer mainPage)
            {
                myActivity = activity;
                myActivity.ActivityResult += OnActivityResult;
                thisPage = mainPage;
            }

            private void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {
                // Unsubscribing first stops a later result from being parsed as a second Google
                // result. The request code is not checked because MainActivity raises this event
                // only for 9001.
                myActivity.ActivityResult -= OnActivityResult;
                thisPage.GoogleResult = GoogleSignInApi.GetSignInResultFromIntent(data);
                MessagingCenter.Send<GoogleSignInPageRenderer>(thisPage, "GoogleResult");
            }
        }

        /// <summary>
        /// Removes every subscription made in SetupListeners, with the same sender types and
        /// message names.
        /// </summary>
        private void DeleteListeners()
        {
            MessagingCenter.Unsubscribe<bridavel.Login.ParseLoginPage>(this, "GoogleSignInRequest");
            MessagingCenter.Unsubscribe<bridavel.Login.ParseLoginPage>(this, "FacebookSignInRequest");
            MessagingCenter.Unsubscribe<bridavel.Login.SignUpPage>(this, "GoogleSignInRequest");
            MessagingCenter.Unsubscribe<bridavel.Login.SignUpPage>(this, "FacebookSignInRequest");
            MessagingCenter.Unsubscribe<GoogleSignInPageRenderer>(this, "GoogleResult");
            MessagingCenter.Unsubscribe<GoogleSignInPageRenderer>(this, "FacebookResult");
        }

        /// <summary>
        /// Leaving the window ends the renderer's sign-in role: the Google client is stopped and
        /// released, and all message subscriptions are removed.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (mGoogleApiClient != null)
            {
                var activity = (MainActivity)Context;
                mGoogleApiClient.StopAutoManage(activity);
                mGoogleApiClient.Disconnect();
                mGoogleApiClient = null;
            }
            DeleteListeners();
        }


        /// <summary>
        /// An error response completes the task with an empty string instead of faulting it, so the
        /// awaiting code always resumes. Otherwise the email field of the JSON response is
        /// returned.
        /// </summary>
        public void OnCompleted(GraphResponse response)
        {

            if (response.Error != null)
            {
                taskCompletionSource.SetResult(string.Empty);
                return;
            }
            var user = response.JSONObject;
            string email = user.GetString("email");
            taskCompletionSource.SetResult(email);
        }


    }

}
