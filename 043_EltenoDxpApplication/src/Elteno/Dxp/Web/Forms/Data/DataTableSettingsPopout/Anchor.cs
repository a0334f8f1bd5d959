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
    /// A partial representation of the TypeScript Anchor DTO.
    /// </summary>
    [TypeScriptDto("Data/DataTableSettingsPopout", "Anchor")]
    internal class Anchor : IJsonable
    {
        /// <summary>
        /// Json.NET passes JSON values into these parameters by name. Any coordinate absent from
        /// the JSON arrives as 0.
        /// </summary>
        public Anchor(Double x, Double y, Double width, Double height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// The values are doubles because the browser sends plain JavaScript numbers. Fractional
        /// values such as 12.5 round-trip unchanged.
        /// </summary>
        [JsonProperty("x")]
        public Double X { get; set; }

        [JsonProperty("y")]
        public Double Y { get; set; }

        [JsonProperty("width")]
        public Double Width { get; set; }

        [JsonProperty("height")]
        public Double Height { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Anchor FromJson(string json)
        {
            // No range checks are made here, so a negative width or height is accepted exactly as
            // sent.
            return JsonConvert.DeserializeObject<Anchor>(json);
        }
    }

}
