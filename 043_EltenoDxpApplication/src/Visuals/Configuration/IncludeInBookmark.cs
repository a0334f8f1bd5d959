/*
 * Holds a single optional enabled flag for bookmark inclusion and maps it to and from JSON by
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/IncludeInBookmark", "IncludeInBookmark")]
    internal class IncludeInBookmark : Internal.IJsonable
    {
        public IncludeInBookmark(bool? isEnabled = null)
        {
            this.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Null, false and true differ in the output: null omits the key, while false and true are
        /// written as "isEnabled":false or "isEnabled":true.
        /// </summary>
        [JsonProperty("isEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsEnabled { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static IncludeInBookmark FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IncludeInBookmark>(json);
        }
    }
}
