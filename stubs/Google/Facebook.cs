// Stands in for the Facebook SDK (Xamarin.Facebook, Xamarin.Facebook.Login, Xamarin.Facebook.Internal).
// The device has at most one Facebook account, named by BRIDAVEL_FACEBOOK_ACCOUNT (an email). Logging in
// starts the login activity for a result; the callback manager reads that result and calls the registered
// callback: OnSuccess with an access token for the account, or, with none, OnCancel. Graph requests for
// "/<user id>" answer with that account's profile.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Google.Services;
using Xamarin.Facebook.Login;

namespace Xamarin.Facebook
{
    public class FacebookException : Java.Lang.Exception
    {
        public FacebookException(string message) : base(message) { }
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new Internal.CallbackManagerImpl();
    }

    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, string userId, string email)
        {
            Token = token;
            UserId = userId;
            Email = email;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string Token { get; }
        public string UserId { get; }
        internal string Email { get; }
    }

    public enum HttpMethod { Get, Post, Delete }

    public class GraphRequest : Java.Lang.Object
    {
        readonly AccessToken accessToken;
        readonly string graphPath;
        readonly ICallback callback;

        public GraphRequest(AccessToken accessToken, string graphPath, Android.OS.Bundle parameters, HttpMethod httpMethod, ICallback callback)
        {
            this.accessToken = accessToken;
            this.graphPath = graphPath;
            this.callback = callback;
        }

        public interface ICallback
        {
            void OnCompleted(GraphResponse response);
        }

        /// Answers a request for the token's own user with its id, name and email; anything else with an error.
        public void ExecuteAsync()
        {
            GraphResponse response;
            if (accessToken != null && graphPath == "/" + accessToken.UserId)
            {
                var profile = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "id", accessToken.UserId },
                    { "name", accessToken.Email.Split('@')[0] },
                    { "email", accessToken.Email },
                });
                response = new GraphResponse(new Org.Json.JSONObject(profile), null);
            }
            else
                response = new GraphResponse(null, new FacebookRequestError(100, "Unsupported get request."));
            DeviceServices.Post(() => callback?.OnCompleted(response));
        }
    }

    public class GraphResponse : Java.Lang.Object
    {
        internal GraphResponse(Org.Json.JSONObject json, FacebookRequestError error)
        {
            JSONObject = json;
            Error = error;
        }

        public Org.Json.JSONObject JSONObject { get; }
        public FacebookRequestError Error { get; }
    }

    public class FacebookRequestError : Java.Lang.Object
    {
        internal FacebookRequestError(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public int ErrorCode { get; }
        public string ErrorMessage { get; }
    }
}

namespace Xamarin.Facebook.Internal
{
    public class CallbackManagerImpl : Java.Lang.Object, ICallbackManager
    {
        /// The request code the login activity is started with.
        public const int LoginRequestCode = 64206;

        internal IFacebookCallback LoginCallback { get; set; }

        public bool OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            if (requestCode != LoginRequestCode || LoginCallback == null) return false;
            LoginManager.Instance.Finish(data, LoginCallback);
            return true;
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken, ICollection<string> grantedPermissions)
        {
            AccessToken = accessToken;
            RecentlyGrantedPermissions = grantedPermissions;
        }

        public AccessToken AccessToken { get; }
        public ICollection<string> RecentlyGrantedPermissions { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        static readonly LoginManager instance = new LoginManager();
        static readonly ConditionalWeakTable<Android.Content.Intent, LoginResult> outcomes = new ConditionalWeakTable<Android.Content.Intent, LoginResult>();
        LoginResult lastOutcome;
        bool lastCancelled = true;

        public static LoginManager Instance => instance;

        public void LogOut() => AccessToken.CurrentAccessToken = null;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            if (callbackManager is Internal.CallbackManagerImpl impl) impl.LoginCallback = callback;
        }

        /// Starts the login activity for a result; the intent carries the account's login, or none when the device has no Facebook account.
        public void LogInWithReadPermissions(Android.App.Activity activity, ICollection<string> permissions)
        {
            var intent = new Android.Content.Intent();
            var email = DeviceServices.FacebookAccount;
            lastCancelled = email == null;
            lastOutcome = null;
            if (email != null)
            {
                var userId = ((uint)email.ToLowerInvariant().GetHashCode()).ToString();
                var token = new AccessToken(IssuedCredentials.Issue(Firebase.Auth.FacebookAuthProvider.ProviderId, email), userId, email);
                lastOutcome = new LoginResult(token, new List<string>(permissions));
                outcomes.AddOrUpdate(intent, lastOutcome);
            }
            activity.StartActivityForResult(intent, Internal.CallbackManagerImpl.LoginRequestCode);
        }

        internal void Finish(Android.Content.Intent data, IFacebookCallback callback)
        {
            LoginResult outcome = null;
            if (data == null || !outcomes.TryGetValue(data, out outcome))
                outcome = lastCancelled ? null : lastOutcome;
            if (outcome == null)
            {
                callback.OnCancel();
                return;
            }
            AccessToken.CurrentAccessToken = outcome.AccessToken;
            callback.OnSuccess(outcome);
        }
    }
}
