// Stands in for Google Sign-In (Android.Gms.Auth.Api, Android.Gms.Auth.Api.SignIn). The device has at most
// one Google account, named by BRIDAVEL_GOOGLE_ACCOUNT (an email). The sign-in intent starts the device's
// account chooser, which answers with that account and an ID token (its email), or, with none, Canceled; the
// answer is read back with GetSignInResultFromIntent (a missing account reads as status 12501, cancelled).
using System;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Google.Services;

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static readonly Common.Apis.Api GOOGLE_SIGN_IN_API = new Common.Apis.Api(false);

        public static readonly IGoogleSignInApi GoogleSignInApi = new GoogleSignInApiImpl();
    }

    public interface IGoogleSignInApi
    {
        Android.Content.Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Android.Content.Intent data);
    }

    class GoogleSignInApiImpl : IGoogleSignInApi
    {
        const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";
        const string AccountExtra = "googleSignInAccount";
        const string TokenExtra = "idToken";

        static GoogleSignInApiImpl()
        {
            // The account chooser: the device's one account, or cancelled when it has none.
            DeviceServices.ProvideActivity(SignInAction, intent =>
            {
                var email = DeviceServices.GoogleAccount;
                if (email == null)
                    return Tuple.Create(Android.App.Result.Canceled, (Android.Content.Intent)null);
                var data = new Android.Content.Intent();
                // The email is put in whether or not RequestEmail was called, whereas Google
                // Sign-In leaves the account's email null unless the options asked for it.
                data.PutExtra(AccountExtra, email);
                if (intent.GetStringExtra("serverClientId") != null)
                    data.PutExtra(TokenExtra, email);
                return Tuple.Create(Android.App.Result.Ok, data);
            });
        }

        public Android.Content.Intent GetSignInIntent(GoogleApiClient client)
        {
            var intent = new Android.Content.Intent(SignInAction);
            if (client.SignInOptions?.ServerClientId != null)
                intent.PutExtra("serverClientId", client.SignInOptions.ServerClientId);
            return intent;
        }

        public GoogleSignInResult GetSignInResultFromIntent(Android.Content.Intent data)
        {
            var email = data?.GetStringExtra(AccountExtra);
            if (email == null)
                return new GoogleSignInResult(null, new Statuses(GoogleSignInStatusCodes.SignInCancelled));
            return new GoogleSignInResult(new GoogleSignInAccount(email, data.GetStringExtra(TokenExtra)), new Statuses(CommonStatusCodes.Success));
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
        }

        public string Email { get; }
        public string IdToken { get; }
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
