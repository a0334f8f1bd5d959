using System;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl;

// IMPORTANT: This code is a partial representation of the generated DTO in the browser client, do not modify.
namespace Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl
{
    /// <summary>
    /// A partial representation of the TypeScript ButtonStatus DTO.
    /// </summary>
    [TypeScriptDto("Data/SimpleSelectColumnsControl", "ButtonStatus")]
    internal class ButtonStatus : IJsonable
    {
        /// <summary>
        /// Json.NET uses this constructor to deserialize. A missing "name" becomes the default
        /// value of ButtonName.
        /// </summary>
        public ButtonStatus(ButtonName name, Boolean enable)
        {
            this.Name = name;
            this.Enable = enable;
        }

        /// <summary>
        /// The enum's wire format follows Json.NET's enum handling, so the browser must send the
        /// matching representation.
        /// </summary>
        [JsonProperty("name")]
        public ButtonName Name { get; set; }

        [JsonProperty("enable")]
        public bool Enable { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// This returns null for a "null" payload.
        /// </summary>
        public static ButtonStatus FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ButtonStatus>(json);
        }
    }

}
