/*
 * Holds one recipe as a plain serializable record that Newtonsoft.Json fills from, or writes to,
 * the JSON keys named in each JsonProperty attribute; the class has no methods.
 */
using System;
using Newtonsoft.Json;

namespace bridavel
{
    [System.Serializable()]
    public class recipeItem
    {
        [JsonProperty("id")]
        public int id;

        [JsonProperty("title")]
        public string title;

        /// <summary>
        /// Stored as a double, so a serving count may be fractional, such as 2.5.
        /// </summary>
        [JsonProperty("numServings")]
        public double numServings;
        [JsonProperty("image")]
        public string image;
        [JsonProperty("method")]
        public string[] method;
        [JsonProperty("notes")]
        public string[] notes;
        [JsonProperty("tags")]
        public string[] tags;

        [JsonProperty("tableObtetixntID")]
        public int[] tableObtetixntID;
        [JsonProperty("tableObtetixntNames")]
        public string[] tableObtetixntNames;

        [JsonProperty("tableMetricMeasurement")]
        public string[] tableMetricMeasurement;
        [JsonProperty("tableMetricValues")]
        public double[] tableMetricValues;

        [JsonProperty("tableUSAMeasurement")]
        public string[] tableUSAMeasurement;
        [JsonProperty("tableUSAValues")]
        public double[] tableUSAValues;

        [JsonProperty("introText")]
        public string introText;

        [JsonProperty("postMethodText")]
        public string postMethodText;

        [JsonProperty("youtube")]
        public string youtube;

        /// <summary>
        /// These flags and fullImage carry no JsonProperty attribute, yet Newtonsoft.Json by
        /// default still serializes public fields, so they are read and written under their own
        /// field names.
        /// </summary>
        public bool bIsFav;
        public bool bVeg;
        public bool bLocked;
        public bool bNew;

        public string fullImage;
    }
}
