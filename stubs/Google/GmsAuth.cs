// Stands in for Google Sign-In (Android.Gms.Auth.Api, Android.Gms.Auth.Api.SignIn). The device has at most
// one Google account, named by BRIDAVEL_GOOGLE_ACCOUNT (an email). The sign-in intent carries the outcome
// the account chooser would give: that account, or, with none, "cancelled" (status 12501), read back from
// the activity result with GetSignInResultFromIntent.
using System.Runtime.CompilerServices;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Google.Services;

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static readonly Common.Apis.Api GOOGLE_SIGN_IN_API = new Common.Apis.Api("Auth.GOOGLE_SIGN_IN_API", false);

        public static readonly IGoogleSignInApi GoogleSignInApi = new GoogleSignInApiImpl();
    }

    public interface IGoogleSignInApi
    {
        Android.Content.Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Android.Content.Intent data);
    }

    class GoogleSignInApiImpl : IGoogleSignInApi
    {
        static readonly ConditionalWeakTable<Android.Content.Intent, GoogleSignInResult> outcomes = new ConditionalWeakTable<Android.Content.Intent, GoogleSignInResult>();
        static GoogleSignInResult lastOutcome;

        public Android.Content.Intent GetSignInIntent(GoogleApiClient client)
        {
            var intent = new Android.Content.Intent();
            var email = DeviceServices.GoogleAccount;
            GoogleSignInResult outcome;
            if (email == null)
                outcome = new GoogleSignInResult(null, new Statuses(GoogleSignInStatusCodes.SignInCancelled, "Sign in cancelled"));
            else
                outcome = new GoogleSignInResult(new GoogleSignInAccount(email, IssuedCredentials.Issue(Firebase.Auth.GoogleAuthProvider.ProviderId, email)), new Statuses(CommonStatusCodes.Success));
            outcomes.AddOrUpdate(intent, outcome);
            lastOutcome = outcome;
            return intent;
        }

        /// The outcome the sign-in intent carried; an intent that did not come from GetSignInIntent reads as the latest sign-in.
        public GoogleSignInResult GetSignInResultFromIntent(Android.Content.Intent data)
        {
            if (data != null && outcomes.TryGetValue(data, out var outcome)) return outcome;
            return lastOutcome ?? new GoogleSignInResult(null, new Statuses(GoogleSignInStatusCodes.SignInCancelled));
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

        public bool RequestsEmail { get; private set; }
        public string ServerClientId { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly GoogleSignInOptions options = new GoogleSignInOptions();

            public Builder(GoogleSignInOptions from)
            {
                options.RequestsEmail = from.RequestsEmail;
                options.ServerClientId = from.ServerClientId;
            }

            public Builder RequestEmail() { options.RequestsEmail = true; return this; }
            public Builder RequestIdToken(string serverClientId) { options.ServerClientId = serverClientId; return this; }
            public GoogleSignInOptions Build() => options;
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string email, string idToken)
        {
            Email = email;
            IdToken = idToken;
            DisplayName = email.Split('@')[0];
            Id = email.GetHashCode().ToString("x8");
        }

        public string Email { get; }
        public string IdToken { get; }
        public string DisplayName { get; }
        public string Id { get; }
    }

    public class GoogleSignInResult : Java.Lang.Object, IResult
    {
        internal GoogleSignInResult(GoogleSignInAccount account, Statuses status)
        {
            SignInAccount = account;
            Status = status;
        }

        public GoogleSignInAccount SignInAccount { get; }
        public Statuses Status { get; }
        public bool IsSuccess => Status.IsSuccess;
    }

    public static class GoogleSignInStatusCodes
    {
        public const int SignInFailed = 12500;
        public const int SignInCancelled = 12501;
    }
}
