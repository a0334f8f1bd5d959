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
    /// A partial representation of the TypeScript IOnClickArg DTO.
    /// </summary>
    [TypeScriptDto("Data/SimpleSelectColumnsControl", "IOnClickArg")]
    internal class IOnClickArg : IJsonable
    {
        /// <summary>
        /// Json.NET binds "searchExpression" here. A missing key or a JSON null gives a null
        /// string, not an empty one.
        /// </summary>
        public IOnClickArg(String searchExpression)
        {
            this.SearchExpression = searchExpression;
        }

        /// <summary>
        /// The expression text is passed through unchanged, and no parsing or validation is done
        /// here.
        /// </summary>
        [JsonProperty("searchExpression")]
        public string SearchExpression { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A "null" payload returns null.
        /// </summary>
        public static IOnClickArg FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IOnClickArg>(json);
        }
    }

}
