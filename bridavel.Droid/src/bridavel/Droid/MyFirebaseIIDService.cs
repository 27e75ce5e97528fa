/*
 * Receives Firebase instance-id token refreshes, logs the new token and passes it to
 * SendRegistrationToServer.
 */
using Android.App;
using Firebase.Iid;
using Android.Util;
using Android.Content;

namespace bridavel.Droid
{
    [Service, IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        private const string TAG = "MyFirebaseIIDService";

        // The new token is read from FirebaseInstanceId.Instance rather than passed in.
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
                
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }
        
        void SendRegistrationToServer(string token)
        {
        }
    }
}
