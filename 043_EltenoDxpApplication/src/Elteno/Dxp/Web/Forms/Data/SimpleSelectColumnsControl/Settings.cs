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
    /// A partial representation of the TypeScript Settings DTO.
    /// </summary>
    [TypeScriptDto("Data/SimpleSelectColumnsControl", "Settings")]
    internal class Settings : IJsonable
    {
        /// <summary>
        /// Json.NET calls this constructor by parameter name. A missing webViewId becomes
        /// Guid.Empty and missing flags become false.
        /// </summary>
        public Settings(Guid webViewId, Boolean hideMoveButtons, Boolean hideAddAllButton)
        {
            this.WebViewId = webViewId;
            this.HideMoveButtons = hideMoveButtons;
            this.HideAddAllButton = hideAddAllButton;
        }

        /// <summary>
        /// The Guid is written in Json.NET's default hyphenated string form. The browser value must
        /// parse as a Guid, or deserialization throws.
        /// </summary>
        [JsonProperty("webViewId")]
        public Guid WebViewId { get; set; }

        [JsonProperty("hideMoveButtons")]
        public bool HideMoveButtons { get; set; }

        [JsonProperty("hideAddAllButton")]
        public bool HideAddAllButton { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A "null" payload returns null. This type shares its simple name with the popout
        /// Settings, so the namespace decides which one is meant.
        /// </summary>
        public static Settings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<Settings>(json);
        }
    }

}
