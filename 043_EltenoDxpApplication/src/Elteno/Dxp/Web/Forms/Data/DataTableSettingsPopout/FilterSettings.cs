using System;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Data.DataTableSettingsPopout;

// IMPORTANT: This code is a partial representation of the generated DTO in the browser client, do not modify.
namespace Elteno.Dxp.Web.Forms.Data.DataTableSettingsPopout
{
    /// <summary>
    /// A partial representation of the TypeScript FilterSettings DTO.
    /// </summary>
    [TypeScriptDto("Data/DataTableSettingsPopout", "FilterSettings")]
    internal class FilterSettings : IJsonable
    {
        /// <summary>
        /// This constructor is also the deserialization path. If "automatic" is missing, it becomes
        /// false.
        /// </summary>
        public FilterSettings(Boolean automatic)
        {
            this.Automatic = automatic;
        }

        /// <summary>
        /// Only this flag crosses the wire for filter settings, nested under "filters" in the
        /// popout Settings.
        /// </summary>
        [JsonProperty("automatic")]
        public bool Automatic { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Unknown keys are ignored. A "null" payload yields null rather than a default instance.
        /// </summary>
        public static FilterSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<FilterSettings>(json);
        }
    }

}
