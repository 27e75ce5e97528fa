/*
 * One entry of the latest-stories ticker: a title and image, and what a tap opens (a web page, a
 * search or a tag). Read from the ticker JSON and saved back to it with Json.NET.
 */
using Newtonsoft.Json;

namespace bridavel
{
    public class tickerItem
    {
        [JsonProperty("id")]
        public int id;

        [JsonProperty("title")]
        public string title;

        [JsonProperty("url")]
        public string url;

        [JsonProperty("tags")]
        public string tags;

        [JsonProperty("searchterm")]
        public string searchterm;

        [JsonProperty("imageUrl")]
        public string imageUrl;

        [JsonProperty("packid")]
        public int packid;
    }
}
