// Stands in for Google Fit (Android.Gms.Fitness, Android.Gms.Fitness.Data): the History API prints each
// data set written to it on the device. Its client needs the device's Google account to connect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Gms.Common.Apis;
using Android.Gms.Fitness.Data;

namespace Android.Gms.Fitness
{
    public static class FitnessClass
    {
        public static readonly Api HISTORY_API = new Api(true);

        public static readonly IHistoryApi HistoryApi = new HistoryApiImpl();
    }

    public interface IHistoryApi
    {
        PendingResult InsertData(GoogleApiClient client, DataSet dataSet);
    }

    class HistoryApiImpl : IHistoryApi
    {
        public PendingResult InsertData(GoogleApiClient client, DataSet dataSet)
        {
            if (client == null || !client.IsConnected || !client.Has(FitnessClass.HISTORY_API))
                return new PendingResult(new Statuses(CommonStatusCodes.SignInRequired));
            // Every point is printed with the time of the call, since these points carry no
            // timestamp, whereas Google Fit stores each point at the time set on it.
            var stamp = DateTime.Now;
            foreach (var point in dataSet.DataPoints)
                Console.WriteLine("[Google Fit] " + dataSet.DataType.Name + " " + stamp.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + ": " + point);
            return new PendingResult(new Statuses(CommonStatusCodes.Success));
        }
    }
}

namespace Android.Gms.Fitness.Data
{
    public class DataType : Java.Lang.Object
    {
        public static readonly DataType TypeNutrition = new DataType("com.google.nutrition");

        DataType(string name) { Name = name; }

        public string Name { get; }
    }

    public class DataSource : Java.Lang.Object
    {
        public const int TypeRaw = 0;
        public const int TypeDerived = 1;

        DataSource() { }

        public string AppPackageName { get; private set; }
        public DataType DataType { get; private set; }
        public string StreamName { get; private set; }
        public int Type { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly DataSource source = new DataSource();

            public Builder SetAppPackageName(string packageName) { source.AppPackageName = packageName; return this; }
            public Builder SetDataType(DataType dataType) { source.DataType = dataType; return this; }
            public Builder SetStreamName(string streamName) { source.StreamName = streamName; return this; }
            public Builder SetType(int type) { source.Type = type; return this; }
            public DataSource Build() => source;
        }
    }

    public class DataSet : Java.Lang.Object
    {
        readonly List<DataPoint> points = new List<DataPoint>();

        DataSet(DataSource source) { DataSource = source; }

        public static DataSet Create(DataSource dataSource) => new DataSet(dataSource);

        public DataSource DataSource { get; }
        public DataType DataType => DataSource.DataType;
        public IList<DataPoint> DataPoints => points.AsReadOnly();

        public DataPoint CreateDataPoint() => new DataPoint(DataSource);

        /// <summary>
        /// The point is added without the check Google Fit makes that its data source matches the
        /// set's.
        /// </summary>
        public void Add(DataPoint dataPoint) => points.Add(dataPoint);
    }

    public class DataPoint : Java.Lang.Object
    {
        readonly Dictionary<string, Value> values = new Dictionary<string, Value>();

        internal DataPoint(DataSource source) { DataSource = source; }

        public DataSource DataSource { get; }

        /// <summary>
        /// Any field is accepted and given a new empty Value on first use, whereas Google Fit
        /// throws when the field is not one of the data type's fields.
        /// </summary>
        public Value GetValue(Field field)
        {
            if (!values.TryGetValue(field.Name, out var value))
                values[field.Name] = value = new Value();
            return value;
        }

        public override string ToString() => string.Join(", ", values.Select(v => v.Key + "=" + v.Value));
    }

    public class Field : Java.Lang.Object
    {
        public static readonly Field FieldFoodItem = new Field("food_item");
        public static readonly Field FieldMealType = new Field("meal_type");
        public static readonly Field FieldNutrients = new Field("nutrients");

        public const int MealTypeUnknown = 0;

        public const string NutrientCalories = "calories";
        public const string NutrientProtein = "protein";
        public const string NutrientTotalCarbs = "carbs.total";
        public const string NutrientSugar = "sugar";
        public const string NutrientTotalFat = "fat.total";
        public const string NutrientSaturatedFat = "fat.saturated";
        public const string NutrientDietaryFiber = "dietary_fiber";
        public const string NutrientSodium = "sodium";

        Field(string name) { Name = name; }

        public string Name { get; }
    }

    public class Value : Java.Lang.Object
    {
        object content;
        readonly SortedDictionary<string, float> map = new SortedDictionary<string, float>(StringComparer.Ordinal);

        public void SetString(string value) => content = value;
        public void SetInt(int value) => content = value;
        public void SetKeyValue(string key, float value) => map[key] = value;

        public override string ToString() =>
            map.Count > 0
                ? "{" + string.Join(", ", map.Select(kv => kv.Key + "=" + kv.Value.ToString("0.##", CultureInfo.InvariantCulture))) + "}"
                : Convert.ToString(content, CultureInfo.InvariantCulture);
    }
}
