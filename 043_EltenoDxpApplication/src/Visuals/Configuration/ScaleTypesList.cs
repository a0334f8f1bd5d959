/*
 * Wraps an array of ScaleTypeItem entries under an items key, so the whole list converts to and
 * from JSON in one call.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ScaleTypesList")]
    internal class ScaleTypesList : IJsonable
    {
        public ScaleTypesList(ScaleTypeItem[] items)
        {
            Items = items;
        }

        /// <summary>
        /// Written even when null, as "items":null, because no null handling is set.
        /// </summary>
        [JsonProperty("items")]
        public ScaleTypeItem[] Items { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ScaleTypesList FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ScaleTypesList>(json);
        }
    }
}
