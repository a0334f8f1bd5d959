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
    /// A partial representation of the TypeScript IColumnCounts DTO.
    /// </summary>
    [TypeScriptDto("Data/SimpleSelectColumnsControl", "IColumnCounts")]
    internal class IColumnCounts : IJsonable
    {
        /// <summary>
        /// Counts are doubles because the browser sends JavaScript numbers. A value such as 3.0
        /// serializes as 3.0, and nothing enforces whole or non-negative numbers.
        /// </summary>
        public IColumnCounts(Double availableColumnCount, Double selectedColumnCount, ButtonStatus[] buttonStatusList)
        {
            this.AvailableColumnCount = availableColumnCount;
            this.SelectedColumnCount = selectedColumnCount;
            this.ButtonStatusList = buttonStatusList;
        }

        [JsonProperty("availableColumnCount")]
        public double AvailableColumnCount { get; set; }

        [JsonProperty("selectedColumnCount")]
        public double SelectedColumnCount { get; set; }

        /// <summary>
        /// The array may be null or empty. The code does not check that each ButtonStatus name is
        /// unique.
        /// </summary>
        [JsonProperty("buttonStatusList")]
        public ButtonStatus[] ButtonStatusList { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A missing count deserializes as 0 and a missing list as null.
        /// </summary>
        public static IColumnCounts FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IColumnCounts>(json);
        }
    }

}
