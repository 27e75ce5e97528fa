// Stands in for Google Play services' common parts (Android.Gms.Common, Android.Gms.Common.Apis,
// Android.Gms.Tasks, Android.Gms.Extensions): availability, API clients that connect on this device, status
// results, and the Task type with its success and failure listeners. Callbacks arrive on the UI thread.
using System;
using System.Collections.Generic;
using Google.Services;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int SignInRequired = 4;

        public ConnectionResult(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }

        /// The stand-in device has no account chooser to offer, so no failure has a resolution.
        public bool HasResolution => false;

        /// Never reached: no failure has a resolution to start.
        public void StartResolutionForResult(Android.App.Activity activity, int requestCode) { }
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        static readonly GoogleApiAvailability instance = new GoogleApiAvailability();

        public static GoogleApiAvailability Instance => instance;

        /// Play services are part of the stand-in device.
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;
    }

    public static class Scopes
    {
        public const string FitnessNutritionReadWrite = "https://www.googleapis.com/auth/fitness.nutrition.write";
    }
}

namespace Android.Gms.Common.Apis
{
    using Android.Gms.Common;

    /// An API a client can be built for; one that needs the user's Google account says so.
    public class Api : Java.Lang.Object
    {
        public Api(bool needsAccount)
        {
            NeedsAccount = needsAccount;
        }

        internal bool NeedsAccount { get; }
    }

    public class Scope : Java.Lang.Object
    {
        public Scope(string scopeUri) { ScopeUri = scopeUri; }
        public string ScopeUri { get; }
    }

    public interface IResult
    {
        Statuses Status { get; }
    }

    public interface IResultCallback
    {
        void OnResult(Java.Lang.Object result);
    }

    public class Statuses : Java.Lang.Object, IResult
    {
        public Statuses(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
        public bool IsSuccess => StatusCode <= 0;
        public Statuses Status => this;

        public override string ToString() => "Status{statusCode=" + StatusCode + ", resolution=null}";
    }

    public static class CommonStatusCodes
    {
        public const int Success = 0;
        public const int SignInRequired = 4;
    }

    /// A result that arrives later; its callback runs on the UI thread.
    public class PendingResult : Java.Lang.Object
    {
        readonly Java.Lang.Object result;

        public PendingResult(Java.Lang.Object result) { this.result = result; }

        public void SetResultCallback(IResultCallback callback) => DeviceServices.Post(() => callback.OnResult(result));
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        readonly List<Api> apis;
        readonly List<IConnectionCallbacks> callbacks;
        readonly List<IOnConnectionFailedListener> failedListeners;

        GoogleApiClient(Builder builder)
        {
            apis = builder.Apis;
            callbacks = builder.Callbacks;
            failedListeners = builder.FailedListeners;
            SignInOptions = builder.SignInOptions;
        }

        internal Android.Gms.Auth.Api.SignIn.GoogleSignInOptions SignInOptions { get; }

        internal bool Has(Api api) => apis.Contains(api);

        public bool IsConnected { get; private set; }
        public bool IsConnecting { get; private set; }

        /// Connects when every API it was built for can be had: those that need a Google account need the device's one.
        public void Connect()
        {
            if (IsConnected || IsConnecting) return;
            IsConnecting = true;
            DeviceServices.Post(() =>
            {
                IsConnecting = false;
                if (apis.Exists(a => a.NeedsAccount) && DeviceServices.GoogleAccount == null)
                {
                    var failure = new ConnectionResult(ConnectionResult.SignInRequired);
                    foreach (var listener in failedListeners) listener.OnConnectionFailed(failure);
                    return;
                }
                IsConnected = true;
                foreach (var callback in callbacks) callback.OnConnected(null);
            });
        }

        public void Disconnect()
        {
            IsConnected = false;
            IsConnecting = false;
        }

        public void StopAutoManage(Android.App.Activity activity) { }

        public interface IConnectionCallbacks
        {
            void OnConnected(Android.OS.Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public class Builder : Java.Lang.Object
        {
            internal readonly List<Api> Apis = new List<Api>();
            internal readonly List<IConnectionCallbacks> Callbacks = new List<IConnectionCallbacks>();
            internal readonly List<IOnConnectionFailedListener> FailedListeners = new List<IOnConnectionFailedListener>();
            internal Android.Gms.Auth.Api.SignIn.GoogleSignInOptions SignInOptions;
            bool autoManage;

            public Builder(Android.Content.Context context) { }

            /// The client connects at once and stays connected while the activity lives.
            public Builder EnableAutoManage(Android.App.Activity activity, int clientId, IOnConnectionFailedListener listener)
            {
                autoManage = true;
                if (listener != null) FailedListeners.Add(listener);
                return this;
            }

            public Builder AddApi(Api api) { Apis.Add(api); return this; }

            public Builder AddApi(Api api, Java.Lang.Object options)
            {
                Apis.Add(api);
                if (options is Android.Gms.Auth.Api.SignIn.GoogleSignInOptions signIn) SignInOptions = signIn;
                return this;
            }

            public Builder AddScope(Scope scope) => this;

            public Builder AddConnectionCallbacks(IConnectionCallbacks callbacks) { Callbacks.Add(callbacks); return this; }

            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) { FailedListeners.Add(listener); return this; }

            public GoogleApiClient Build()
            {
                var client = new GoogleApiClient(this);
                if (autoManage) client.Connect();
                return client;
            }
        }
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    /// A finished piece of work: listeners added to it are called on the UI thread with its result or failure.
    public class Task : Java.Lang.Object
    {
        Task(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            Result = result;
            Exception = exception;
        }

        internal static Task FromResult(Java.Lang.Object result) => new Task(result, null);
        internal static Task FromException(Java.Lang.Exception exception) => new Task(null, exception);

        public bool IsSuccessful => Exception == null;
        public Java.Lang.Object Result { get; }
        public Java.Lang.Exception Exception { get; }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            if (IsSuccessful) DeviceServices.Post(() => listener.OnSuccess(Result));
            return this;
        }

        public Task AddOnFailureListener(IOnFailureListener listener)
        {
            if (!IsSuccessful) DeviceServices.Post(() => listener.OnFailure(Exception));
            return this;
        }
    }
}

namespace Android.Gms.Extensions
{
    /// The extensions' namespace, which MainActivity imports; the app calls none of them.
    public static class TasksExtensions
    {
    }
}
