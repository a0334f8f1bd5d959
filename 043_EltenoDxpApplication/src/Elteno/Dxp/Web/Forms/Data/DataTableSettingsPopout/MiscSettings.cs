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
    /// A partial representation of the TypeScript MiscSettings DTO.
    /// </summary>
    [TypeScriptDto("Data/DataTableSettingsPopout", "MiscSettings")]
    internal class MiscSettings : IJsonable
    {
        /// <summary>
        /// Parameter names drive deserialization, so keep them aligned with the JSON names. Each
        /// flag that is missing arrives as false.
        /// </summary>
        public MiscSettings(Boolean showInUserInterface, Boolean cacheCalculatedColumns, Boolean showPromptForColumnMismatches)
        {
            this.ShowInUserInterface = showInUserInterface;
            this.CacheCalculatedColumns = cacheCalculatedColumns;
            this.ShowPromptForColumnMismatches = showPromptForColumnMismatches;
        }

        /// <summary>
        /// All three flags are independent booleans. The type does not enforce any combination
        /// between them.
        /// </summary>
        [JsonProperty("showInUserInterface")]
        public bool ShowInUserInterface { get; set; }

        [JsonProperty("cacheCalculatedColumns")]
        public bool CacheCalculatedColumns { get; set; }

        [JsonProperty("showPromptForColumnMismatches")]
        public bool ShowPromptForColumnMismatches { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// This returns null for a "null" payload. Property order in the JSON does not matter.
        /// </summary>
        public static MiscSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<MiscSettings>(json);
        }
    }

}
