/*
 * Carries the frozen-column count and the table's column count to and from the web side. Both are
 * nullable doubles, and a null Value leaves the frozen count unchanged in Set. ToJson writes them
 * as value and tableNumOfColumns.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.FrozenColumns {
    internal class FrozenColumnsSettings : Elteno.Dxp.Internal.IJsonable { 
        public double? Value { get; set; }

        public double? TableNumOfColumns { get; set; }

        public FrozenColumnsSettings(double? value = null, double? tableNumOfColumns = null) {
            Value = value;
            TableNumOfColumns = tableNumOfColumns;
        }

        /// <summary>
        /// Writes these settings with the camel-case keys the web side reads.
        /// </summary>
        public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });
    }
}
