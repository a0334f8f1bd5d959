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
    /// A partial representation of the TypeScript LinkedBehaviorArg DTO.
    /// </summary>
    [TypeScriptDto("Data/DataTableSettingsPopout", "LinkedBehaviorArg")]
    internal class LinkedBehaviorArg : IJsonable
    {
        /// <summary>
        /// Json.NET binds "useLinkedData" to this parameter by name. If the key is absent, the
        /// value is false.
        /// </summary>
        public LinkedBehaviorArg(Boolean useLinkedData)
        {
            this.UseLinkedData = useLinkedData;
        }

        /// <summary>
        /// This wire name must stay identical to the TypeScript side. Otherwise the flag silently
        /// reads as false.
        /// </summary>
        [JsonProperty("useLinkedData")]
        public bool UseLinkedData { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A "null" payload returns null, and malformed JSON throws a JsonReaderException.
        /// </summary>
        public static LinkedBehaviorArg FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LinkedBehaviorArg>(json);
        }
    }

}
