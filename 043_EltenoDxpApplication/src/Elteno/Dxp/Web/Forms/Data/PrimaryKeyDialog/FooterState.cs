using System;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Data.PrimaryKeyDialog;

// IMPORTANT: This code is a partial representation of the generated DTO in the browser client, do not modify.
namespace Elteno.Dxp.Web.Forms.Data.PrimaryKeyDialog
{
    /// <summary>
    /// A partial representation of the TypeScript FooterState DTO.
    /// </summary>
    [TypeScriptDto("Data/PrimaryKeyDialog", "FooterState")]
    internal class FooterState : IJsonable
    {
        /// <summary>
        /// Json.NET builds instances through this constructor because there is no parameterless
        /// one. It matches each parameter to a JSON property by name, ignoring case, so renaming a
        /// parameter breaks deserialization.
        /// </summary>
        public FooterState(Guid webViewId, Boolean okButtonEnabled, Boolean nonUniqueKeyError)
        {
            this.WebViewId = webViewId;
            this.OkButtonEnabled = okButtonEnabled;
            this.NonUniqueKeyError = nonUniqueKeyError;
        }

        /// <summary>
        /// The JSON names must match the browser DTO exactly. A missing "webViewId" deserializes as
        /// Guid.Empty rather than failing.
        /// </summary>
        [JsonProperty("webViewId")]
        public Guid WebViewId { get; set; }

        [JsonProperty("okButtonEnabled")]
        public bool OkButtonEnabled { get; set; }

        /// <summary>
        /// A missing key deserializes as false, the same as an explicit false.
        /// </summary>
        [JsonProperty("nonUniqueKeyError")]
        public bool NonUniqueKeyError { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// If the JSON text is "null", this returns null. Callers must check for null before
        /// reading properties.
        /// </summary>
        public static FooterState FromJson(string json)
        {
            return JsonConvert.DeserializeObject<FooterState>(json);
        }
    }

}
