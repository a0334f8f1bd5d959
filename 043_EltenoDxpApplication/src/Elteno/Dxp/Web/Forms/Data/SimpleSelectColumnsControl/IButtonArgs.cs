using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl;

// IMPORTANT: This code is a partial representation of the generated DTO in the browser client, do not modify.
namespace Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl
{
    /// <summary>
    /// A partial representation of the TypeScript IButtonArgs DTO.
    /// </summary>
    [TypeScriptDto("Data/SimpleSelectColumnsControl", "IButtonArgs")]
    internal class IButtonArgs : IJsonable
    {
        /// <summary>
        /// The array is stored as passed, with no copy and no null check. A missing key yields
        /// null, not an empty array.
        /// </summary>
        public IButtonArgs(ButtonName[] buttonNames)
        {
            this.ButtonNames = buttonNames;
        }

        /// <summary>
        /// Duplicates and ordering are kept exactly as sent.
        /// </summary>
        [JsonProperty("buttonNames")]
        public ButtonName[] ButtonNames { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Callers must allow for both a null result and a null ButtonNames.
        /// </summary>
        public static IButtonArgs FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IButtonArgs>(json);
        }
    }

}
