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
    /// A partial representation of the TypeScript ISearch DTO.
    /// </summary>
    [TypeScriptDto("Data/SimpleSelectColumnsControl", "ISearch")]
    internal class ISearch : IJsonable
    {
        /// <summary>
        /// Both search strings can be null when their keys are absent. An empty string and null
        /// stay distinct.
        /// </summary>
        public ISearch(String available, String selected)
        {
            this.Available = available;
            this.Selected = selected;
        }

        /// <summary>
        /// The available and selected searches are carried independently of each other.
        /// </summary>
        [JsonProperty("available")]
        public string Available { get; set; }

        [JsonProperty("selected")]
        public string Selected { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A "null" payload returns null rather than an instance.
        /// </summary>
        public static ISearch FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ISearch>(json);
        }
    }

}
