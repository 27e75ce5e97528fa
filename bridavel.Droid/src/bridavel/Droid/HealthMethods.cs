/*
 * The app's IHealthMethods on Google Fit. WriteData builds a nutrition data set for the named entry
 * and inserts it through the Fit History API once the Fit client is connected; the outcome is shown
 * by SendMessageResultCallback. A connection that needs the user's consent starts its resolution
 * with request code 1, and MainActivity calls ActivityResultOk when the user allowed it.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Fitness;
using Android.Gms.Fitness.Data;
using Android.OS;
using bridavel.HealthModule;

namespace bridavel.Droid
{
    /// <summary>
    /// The connection callbacks and the failure listener are this same object, registered on the
    /// client in WriteData. OnConnected and OnConnectionFailed below are therefore the client's
    /// replies to Connect.
    /// </summary>
    public class HealthMethods : Java.Lang.Object, IHealthMethods, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {
        /// <summary>
        /// This class reads myContext and myActivity but never assigns them. The context must be
        /// set before HaveHealthPermission or WriteData runs, and the activity before a resolution
        /// is started.
        /// </summary>
        public static Context myContext;
        public static Activity myActivity;
        /// <summary>
        /// Once true, later failures that have a resolution start no new consent screen. This class
        /// only ever sets it to true, so starting another resolution needs code elsewhere to clear
        /// it.
        /// </summary>
        public static bool authInProgress = false;

        /// <summary>
        /// Default hands out one shared instance, so the client and the pending data kept below
        /// carry over between calls made through it.
        /// </summary>
        private static readonly HealthMethods healthInstance = new HealthMethods();

        public static HealthMethods Default
        {
            get
            {
                return healthInstance;
            }
        }

        GoogleApiClient mClient;
        /// <summary>
        /// Only the latest data set waits for a connection. Two WriteData calls before the client
        /// connects replace the first set, so only the second is inserted.
        /// </summary>
        DataSet pendingData;

        public bool HaveHealthPermission()
        {
            // Checks only that Google Play Services is available on the device; it does not ask
            // Fit whether nutrition access was granted.
            return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(myContext) == ConnectionResult.Success;
        }

        public void WriteData(string name, double calories, double protein, double carbs, double sugar, double fat,
            double satfat, double fiber, double sodium, bool bForce)
        {
            DataSource dataSource = new DataSource.Builder()
                .SetAppPackageName(myContext.PackageName)
                .SetDataType(DataType.TypeNutrition)
                .SetStreamName("nutrition")
                .SetType(DataSource.TypeRaw)
                .Build();

            DataSet dataSet = DataSet.Create(dataSource);
            DataPoint dataPoint = dataSet.CreateDataPoint();
            dataPoint.GetValue(Field.FieldFoodItem).SetString(name);
            dataPoint.GetValue(Field.FieldMealType).SetInt(Field.MealTypeUnknown);

            Value nutrients = dataPoint.GetValue(Field.FieldNutrients);
            // Each nutrient is narrowed from double to float, so 12.345678901 is stored as about
            // 12.345679.
            nutrients.SetKeyValue(Field.NutrientCalories, (float)calories);
            nutrients.SetKeyValue(Field.NutrientProtein, (float)protein);
            nutrients.SetKeyValue(Field.NutrientTotalCarbs, (float)carbs);
            nutrients.SetKeyValue(Field.NutrientSugar, (float)sugar);
            nutrients.SetKeyValue(Field.NutrientTotalFat, (float)fat);
            nutrients.SetKeyValue(Field.NutrientSaturatedFat, (float)satfat);
            nutrients.SetKeyValue(Field.NutrientDietaryFiber, (float)fiber);
            nutrients.SetKeyValue(Field.NutrientSodium, (float)sodium);
            dataSet.Add(dataPoint);

            pendingData = dataSet;

            if (mClient != null && mClient.IsConnected)
            {
                InsertPendingData();
                return;
            }

            // The client is built once and then reused by later WriteData calls and by
            // ActivityResultOk.
            if (mClient == null)
            {
                mClient = new GoogleApiClient.Builder(myContext)
                    .AddApi(FitnessClass.HISTORY_API)
                    .AddScope(new Scope(Scopes.FitnessNutritionReadWrite))
                    .AddConnectionCallbacks(this)
                    .AddOnConnectionFailedListener(this)
                    .Build();
            }

            mClient.Connect();
        }

        public void ActivityResultOk()
        {
            // Skips the call while a connection is under way or already made. pendingData, which a
            // failure with a resolution leaves in place, is then inserted by OnConnected.
            if (mClient != null && !mClient.IsConnecting && !mClient.IsConnected)
            {
                mClient.Connect();
            }
        }

        public void OnConnected(Bundle connectionHint)
        {
            InsertPendingData();
        }

        public void OnConnectionSuspended(int cause)
        {
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
            // Without a resolution the user cannot be asked to fix the failure, so the waiting
            // data is dropped rather than kept for a later connection.
            if (!result.HasResolution)
            {
                pendingData = null;
                var msg = new MessageAndroid();
                msg.ShortAlert("Unable to connect to Google Fit, please sign in to a Google account");
                return;
            }

            if (!authInProgress)
            {
                authInProgress = true;
                result.StartResolutionForResult(myActivity, 1);
            }
        }

        void InsertPendingData()
        {
            if (pendingData == null)
            {
                return;
            }

            FitnessClass.HistoryApi.InsertData(mClient, pendingData).SetResultCallback(new SendMessageResultCallback());
            // Cleared once the set has been handed to InsertData, so a later OnConnected, such as
            // one after a reconnect, does not insert the same set twice.
            pendingData = null;
        }
    }
}
