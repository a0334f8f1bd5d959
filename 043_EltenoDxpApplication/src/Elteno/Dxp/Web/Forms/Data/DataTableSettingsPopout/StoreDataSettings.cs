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
    /// A partial representation of the TypeScript StoreDataSettings DTO.
    /// </summary>
    [TypeScriptDto("Data/DataTableSettingsPopout", "StoreDataSettings")]
    internal class StoreDataSettings : IJsonable
    {
        /// <summary>
        /// Json.NET fills these parameters by name. Each flag that is missing becomes false.
        /// </summary>
        public StoreDataSettings(Boolean canChangeToLinked, Boolean linked)
        {
            this.CanChangeToLinked = canChangeToLinked;
            this.Linked = linked;
        }

        /// <summary>
        /// The two flags are carried independently, so Linked may be true even when
        /// CanChangeToLinked is false.
        /// </summary>
        [JsonProperty("canChangeToLinked")]
        public bool CanChangeToLinked { get; set; }

        [JsonProperty("linked")]
        public bool Linked { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A "null" payload returns null rather than an instance.
        /// </summary>
        public static StoreDataSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<StoreDataSettings>(json);
        }
    }

}
