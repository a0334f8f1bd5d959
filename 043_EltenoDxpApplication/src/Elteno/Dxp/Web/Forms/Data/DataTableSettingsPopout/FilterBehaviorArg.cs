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
    /// A partial representation of the TypeScript FilterBehaviorArg DTO.
    /// </summary>
    [TypeScriptDto("Data/DataTableSettingsPopout", "FilterBehaviorArg")]
    internal class FilterBehaviorArg : IJsonable
    {
        /// <summary>
        /// Json.NET routes "createAutomatically" into this parameter. If the key is absent, the
        /// value is false.
        /// </summary>
        public FilterBehaviorArg(Boolean createAutomatically)
        {
            this.CreateAutomatically = createAutomatically;
        }

        /// <summary>
        /// The wire name must match the browser DTO. A mismatch would silently leave the value
        /// false, not raise an error.
        /// </summary>
        [JsonProperty("createAutomatically")]
        public bool CreateAutomatically { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// This returns null for a "null" payload, and extra unknown JSON keys are ignored.
        /// </summary>
        public static FilterBehaviorArg FromJson(string json)
        {
            return JsonConvert.DeserializeObject<FilterBehaviorArg>(json);
        }
    }

}
