/*
 * Keeps the CurrentActivity plugin pointed at the activity most recently created, started or
 * resumed, by registering this application for activity lifecycle callbacks while the process
 * runs.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Firebase.Analytics;
using Firebase;
using Android.Util;
using Plugin.CurrentActivity;
using System;
using FFImageLoading;
using FFImageLoading.Work;
using FFImageLoading.Forms.Platform;

namespace bridavel.Droid
{
    //It is simplest to enter the ids manually here as the build engines differ (Android/XCode)
    [Application(Theme = "@style/MainTheme", Label = "ZennoVex")]
    class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Xamarin needs this JNI constructor to create the managed object for the native
        /// Application instance.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer){        }


        public override void OnCreate()
        {
            base.OnCreate();
            


                // Registered in Application.OnCreate, which runs before any activity is created,
                // so the first activity is already tracked.
                RegisterActivityLifecycleCallbacks(this);

            var options = new FirebaseOptions.Builder()
                .SetApplicationId("YOUR_FIREBASE_APPLICATION_ID")
                    .SetApiKey("YOUR_FIREBASE_API_KEY")
               .SetDatabaseUrl("https://YOUR_PROJECT_ID.firebaseio.com")
                    .SetGcmSenderId("YOUR_GCM_SENDER_ID")
                    .Build();

        }


        public override void OnTerminate()
        {
            base.OnTerminate();
            // Removes the callbacks registered in OnCreate.
            UnregisterActivityLifecycleCallbacks(this);
        }

        #region IActivityLifecycleCallbacks implementation

        public void OnActivityDestroyed(Android.App.Activity activity) { }
        public void OnActivityPaused(Android.App.Activity activity) {}
        /// <summary>
        /// Created, started and resumed all set the current activity, so returning to an activity
        /// that already exists updates it too.
        /// </summary>
        public void OnActivityResumed(Android.App.Activity activity) {
            CrossCurrentActivity.Current.Activity = activity;
        }
        public void OnActivityStarted(Android.App.Activity activity) {
            CrossCurrentActivity.Current.Activity = activity;
        }
        public void OnActivityStopped(Android.App.Activity activity) { }
        public void OnActivityCreated(Android.App.Activity activity, Bundle savedInstanceState) {
            CrossCurrentActivity.Current.Activity = activity;
        }
        public void OnActivitySaveInstanceState(Android.App.Activity activity, Bundle outState) { }

        #endregion

    }
}
