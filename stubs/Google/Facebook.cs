// Stands in for the Facebook SDK (Xamarin.Facebook, Xamarin.Facebook.Login, Xamarin.Facebook.Internal).
// The device has at most one Facebook account, named by BRIDAVEL_FACEBOOK_ACCOUNT (an email). Logging in
// starts the device's Facebook login screen for a result; the callback manager reads that result and calls
// the registered callback: OnSuccess with an access token (the account's email), or, with none,
// OnCancel. Graph requests for "/<user id>" answer with that account's profile.
using System;
using System.Collections.Generic;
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

        /// Hands the login activity's answer to the registered callback: a token is a success, anything else cancelled.
        public bool OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            if (requestCode != LoginRequestCode || LoginCallback == null) return false;
            var result = LoginManager.Instance.ResultFrom(resultCode, data);
            if (result == null)
            {
                LoginCallback.OnCancel();
                return true;
            }
            AccessToken.CurrentAccessToken = result.AccessToken;
            LoginCallback.OnSuccess(result);
            return true;
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AccessToken AccessToken { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        const string LoginAction = "com.facebook.LOGIN";
        static readonly LoginManager instance = new LoginManager();

        static LoginManager()
        {
            // The login screen: the device's one Facebook account logs in, or the login is cancelled.
            DeviceServices.ProvideActivity(LoginAction, intent =>
            {
                var email = DeviceServices.FacebookAccount;
                if (email == null)
                    return Tuple.Create(Android.App.Result.Canceled, (Android.Content.Intent)null);
                var data = new Android.Content.Intent();
                data.PutExtra("email", email);
                data.PutExtra("userId", ((uint)email.ToLowerInvariant().GetHashCode()).ToString());
                data.PutExtra("token", email);
                return Tuple.Create(Android.App.Result.Ok, data);
            });
        }

        public static LoginManager Instance => instance;

        public void LogOut() => AccessToken.CurrentAccessToken = null;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            if (callbackManager is Internal.CallbackManagerImpl impl) impl.LoginCallback = callback;
        }

        /// Starts the login screen for a result, which MainActivity hands to the callback manager.
        public void LogInWithReadPermissions(Android.App.Activity activity, ICollection<string> permissions)
        {
            activity.StartActivityForResult(new Android.Content.Intent(LoginAction), Internal.CallbackManagerImpl.LoginRequestCode);
        }

        internal LoginResult ResultFrom(int resultCode, Android.Content.Intent data)
        {
            var token = data?.GetStringExtra("token");
            if (resultCode != (int)Android.App.Result.Ok || token == null) return null;
            return new LoginResult(new AccessToken(token, data.GetStringExtra("userId"), data.GetStringExtra("email")));
        }
    }
}
