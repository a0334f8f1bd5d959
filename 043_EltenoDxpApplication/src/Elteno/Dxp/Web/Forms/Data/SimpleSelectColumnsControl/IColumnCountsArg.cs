using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl;

// IMPORTANT: This code is a partial representation of the generated DTO in the browser client, do not modify.
namespace Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl
{
    /// <summary>
    /// A partial representation of the TypeScript IColumnCountsArg DTO.
    /// </summary>
    [TypeScriptDto("Data/SimpleSelectColumnsControl", "IColumnCountsArg")]
    internal class IColumnCountsArg : IJsonable
    {
        /// <summary>
        /// The nested objects are bound by name, and either one is null when its key is absent.
        /// </summary>
        public IColumnCountsArg(ISearch search, IButtonArgs buttonArgs)
        {
            this.Search = search;
            this.ButtonArgs = buttonArgs;
        }

        /// <summary>
        /// ISearch and IButtonArgs are serialized inline under these keys, so their own wire names
        /// apply inside.
        /// </summary>
        [JsonProperty("search")]
        public ISearch Search { get; set; }

        [JsonProperty("buttonArgs")]
        public IButtonArgs ButtonArgs { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// This returns null for a "null" payload. Check the nested members before use.
        /// </summary>
        public static IColumnCountsArg FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IColumnCountsArg>(json);
        }
    }

}
