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
    /// A partial representation of the TypeScript CheckboxArg DTO.
    /// </summary>
    [TypeScriptDto("Data/DataTableSettingsPopout", "CheckboxArg")]
    internal class CheckboxArg : IJsonable
    {
        /// <summary>
        /// Deserialization calls this constructor. A JSON object without "isChecked" produces
        /// IsChecked = false.
        /// </summary>
        public CheckboxArg(Boolean isChecked)
        {
            this.IsChecked = isChecked;
        }

        /// <summary>
        /// The lower-case name is the wire contract with the browser and has to stay in step with
        /// the TypeScript DTO.
        /// </summary>
        [JsonProperty("isChecked")]
        public bool IsChecked { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Malformed JSON throws a JsonReaderException. A "null" payload returns null instead of an
        /// instance.
        /// </summary>
        public static CheckboxArg FromJson(string json)
        {
            return JsonConvert.DeserializeObject<CheckboxArg>(json);
        }
    }

}
