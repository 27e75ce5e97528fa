/*
 * Hosts the shared Forms app on Android and routes activity results back to whatever started the
 * matching activity. OnCreate swaps out the splash theme and starts analytics, crash reporting and
 * the UI plugins. It then hands the storage, health and billing services to the shared App, loads
 * the recipe list, and only then loads the App. OnActivityResult gives results to the Facebook
 * callback manager while one is set; otherwise it routes them by request code to Google sign-in,
 * health authorization or in-app billing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Fitness;
using Android.Gms.Fitness.Data;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Firebase;
using Firebase.Analytics;
using Firebase.Auth;
using Firebase.Iid;
using Firebase.Messaging;
using IO.Fabric.Sdk.Android;
using bridavel;
using bridavel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DeviceOrientation.Forms.Plugin.Droid;
using System;
using Android.Gms.Extensions;
using System.Threading.Tasks;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Internal;
using bridavel.Login;
using System.IO;
using Java.IO;
using static bridavel.Droid.ParseStorage;
using System.Collections.Generic;
using ServiceStack.Text;
using System.Linq;
using static Plugin.InAppBilling.InAppBillingImplementation;
using Newtonsoft.Json;
using Android.Support.Design.Widget;
using Plugin.InAppBilling;
using CarouselView.FormsPlugin.Android;
using bridavel.HealthModule;
using SegmentedControl.FormsPlugin.Android;
using FFImageLoading.Forms.Platform;
using DLToolkit.Forms.Controls;
using Acr.UserDialogs;

namespace bridavel.Droid
{
    /// <summary>
    /// Declaring ScreenSize and Orientation changes keeps Android from recreating the activity on
    /// them; OnConfigurationChanged is called instead.
    /// </summary>
    [Activity(Label = "ZennoVex", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Raised only for request code 9001; GoogleSignInPageRenderer's listener subscribes to it
        /// for a single result.
        /// </summary>
        public event Action<int, Result, Intent> ActivityResult;
        protected override async void OnCreate(Bundle bundle)
        {
            // The manifest theme is the splash theme; switching to MainTheme and setting the tab
            // and toolbar layouts before base.OnCreate makes the real UI inflate with them.
            SetTheme(Resource.Style.MainTheme);
            TabLayoutResource = Resource.Layout.tabs;
            ToolbarResource = Resource.Layout.toolbar;
            base.OnCreate(bundle);


            firebaseAnalytics = FirebaseAnalytics.GetInstance(this);
            // Logs an OpenApp event each time this activity is created.
            firebaseAnalytics.LogEvent("OpenApp", null);
            
            Fabric.With(this, new Com.Crashlytics.Android.Crashlytics());


            //18/01/2019 - Dealing with the timing of the loading page. Want to make it as small as possible
            //I am sort of doing this with the Diagnostics library - Stopwatch class.

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            Rg.Plugins.Popup.Popup.Init(this, bundle);
            // Flags must be set before Forms.Init reads them.
            Forms.SetFlags("Visual_Experimental");


            global::Xamarin.Forms.Forms.Init(this, bundle);
            global::Xamarin.Forms.FormsMaterial.Init(this, bundle);

            DeviceOrientationImplementation.Init();
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();
            var formsInitMs = sw.ElapsedMilliseconds;
           
            sw.Stop();

            sw.Reset();
            sw.Start();
            MR.Gestures.Android.Settings.LicenseKey = "YOUR-MR-GESTURES-LICENSE-KEY";

            SegmentedControlRenderer.Init();

            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            FlowListView.Init();
            UserDialogs.Init(() => this);
            var pluginsInitMs = sw.ElapsedMilliseconds;
            sw.Stop();

            // HealthMethods gets this activity as both context and activity before App.Init
            // receives HealthMethods.Default.
            HealthMethods.myContext = this;
            HealthMethods.myActivity = this;
            bridavel.App.Init(ParseStorage.Default, HealthMethods.Default,PurchaseMethods.Default);

            //5-10ms
            sw.Reset();
            sw.Start();
            // Runs before LoadApplication, so setJsonData already holds the recipe list when the
            // App is constructed.
            LoadJson();
            var loadJsonMs = sw.ElapsedMilliseconds;
            sw.Stop();


            sw = new System.Diagnostics.Stopwatch();
            sw.Reset();
            sw.Start();
            LoadApplication(new bridavel.App());

            var loadApplicationMs = sw.ElapsedMilliseconds;
            // Because of this await, everything below runs in a later continuation, after OnCreate
            // has returned to Android.
            await Task.Delay(1);
            sw.Stop();

            Android.Util.Log.Debug("mainactivity", "google app id: "+ GetString(Resource.String.google_app_id));
            Android.Util.Log.Debug("mainactivity", "InstanceID token: " + FirebaseInstanceId.Instance.Token);


            // When a Firebase user is already signed in, crash reports are tagged with that user's
            // uid.
            if(FirebaseAuth.Instance.CurrentUser != null)
            {
                Com.Crashlytics.Android.Crashlytics.SetUserIdentifier(FirebaseAuth.Instance.CurrentUser.Uid);
            }
        }

        /// <summary>
        /// Set by GoogleSignInPageRenderer for the duration of a Facebook login and cleared in each
        /// of its callback handlers. While it is non-null, OnActivityResult forwards every result
        /// here and no other branch runs.
        /// </summary>
        public static ICallbackManager CallbackManager = null;


        public override void OnBackPressed()
        {
            // The popup plugin gets the back press first; base.OnBackPressed is passed as the
            // action it runs when no popup takes the press.
            if (Rg.Plugins.Popup.Popup.SendBackPressed(() => { base.OnBackPressed(); }))
            {
                // Do something if there are some pages in the `PopupStack`
            }
            else
            {
                // Do something if there are not any pages in the `PopupStack`
            }
        }

        /// <summary>
        /// The order matters. The Facebook manager takes precedence; then code 9001 goes to the
        /// Google sign-in listener, code 1 to health authorization, and any other code to the
        /// billing plugin.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (CallbackManager != null)
            {
                CallbackManager.OnActivityResult(requestCode, (int)resultCode, data);
            }
            else if (requestCode == 9001)
            {
                ActivityResult?.Invoke(requestCode, resultCode, data);
            }
            else if (requestCode == 1)
            {
                // The in-progress flag is cleared for every result under this code;
                // ActivityResultOk runs only for Result.Ok.
                HealthMethods.authInProgress = false;
                if (resultCode == Result.Ok)
                {
                    HealthMethods.Default.ActivityResultOk();
                }
            }
            //this is required for in app billing to work
            else
            {
                // HandleActivityResult is the billing plugin's static handler, imported with using
                // static.
                HandleActivityResult(requestCode,resultCode,data);
            }
        }

        //fixes crash
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Passes the new configuration to the orientation plugin; rotation arrives here rather
            // than recreating the activity.
            DeviceOrientationImplementation.NotifyOrientationChange(newConfig);
        }


        /// <summary>
        /// Static and assigned in OnCreate; it is null until the first OnCreate.
        /// </summary>
        public static FirebaseAnalytics firebaseAnalytics;

        /// <summary>
        /// Builds the recipe list and passes it to bridavel.App.setJsonData. A recipes.json file in
        /// the personal documents folder takes priority and is deserialized with Json.NET. Without
        /// it, the bundled lightRecipes raw resource is parsed with ServiceStack.Text and each
        /// object is mapped field by field.
        /// </summary>
        void LoadJson()
        {
            List<recipeItem> myRecipes;
            var filePath = "recipes.json";

            string myAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            string path = System.IO.Path.Combine(myAppData, filePath);
            if (!System.IO.File.Exists(path))
            {
                try
                {
                    var stopwatchTest = new System.Diagnostics.Stopwatch();
                    stopwatchTest.Reset();
                    stopwatchTest.Start();
                    // The resource is read into one string before parsing; disposing the
                    // StreamReader also closes the resource stream.
                    var myinput = Resources.OpenRawResource(Resource.Raw.lightRecipes);
                    string results = string.Empty;

                    using (StreamReader fsr = new StreamReader(myinput))
                    {
                        results = fsr.ReadToEnd();
                    }
                    stopwatchTest.Stop();
                    var readRecipesMs = stopwatchTest.ElapsedMilliseconds;
                    stopwatchTest.Reset();
                    stopwatchTest.Start();
                    // Every recipe starts with bIsFav false; tags, method steps and the obtetixnt
                    // and measurement tables come straight from their JSON arrays.
                    myRecipes = JsonArrayObjects.Parse(results).ConvertAll(x => new recipeItem()
                    {
                        tags = x.GetArray<string>("tags"),
                        title = x.Get("title"),
                        id = x.JsonTo<int>("id"),
                        introText = x.Get("introText"),
                        method = x.GetArray<string>("method"),
                        postMethodText = x.Get("postMethodText"),
                        numServings = x.JsonTo<double>("numServings"),
                        tableMetricMeasurement = x.GetArray<string>("tableMetricMeasurement"),
                        tableMetricValues = x.GetArray<double>("tableMetricValues"),
                        notes = x.GetArray<string>("notes"),
                        tableObtetixntNames = x.GetArray<string>("tableObtetixntNames"),
                        tableObtetixntID = x.GetArray<int>("tableObtetixntID"),
                        youtube = x.Get("youtube"),
                        tableUSAMeasurement = x.GetArray<string>("tableUSAMeasurement"),
                        tableUSAValues = x.GetArray<double>("tableUSAValues"),
                        bIsFav = false,
                        fullImage = x.Get("fullImage"),
                        bLocked = !x.JsonTo<bool>("bLocked")
                    });

                    // A recipe counts as new when its tags contain the exact string "New"; for
                    // tags ["Vegan","New"], bNew becomes true.
                    foreach (var recipeItem in myRecipes)
                    {
                        if (recipeItem.tags.Contains("New"))
                        {
                            recipeItem.bNew = true;
                        }
                    }
                    stopwatchTest.Stop();
                    var parseRecipesMs = stopwatchTest.ElapsedMilliseconds;
                }
                catch
                {
                    // Any failure while reading or parsing the resource ends LoadJson here.
                    myRecipes = new List<recipeItem>();
                    return;
                }
                
            }
            else
            {
                // The cached file must hold a JSON array of recipeItem objects in Json.NET's
                // default shape.
                StreamReader file;
                using (file = System.IO.File.OpenText(path))
                {
                    Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                    myRecipes = (List<recipeItem>)serializer.Deserialize(file, typeof(List<recipeItem>));
                }
                file.Close();

            }

            // The App receives the list through a static setter on its type.
            bridavel.App.setJsonData(myRecipes);
        }



    }
}
