/*
 * Holds the drawing-order expression and reversed flag for exchange with the web side, which
 * ToJson writes as expression and isReversed. A null field tells the configuration's Set to leave
 * that axis property as it is.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.DrawingOrder {
    internal class DrawingOrderSettings : Elteno.Dxp.Internal.IJsonable {
        public string Expression { get; set; }

        public bool? IsReversed { get; set; }

        public DrawingOrderSettings(string expression, bool? isReversed) {
            Expression = expression;
            IsReversed = isReversed;
        }

        /// <summary>
        /// Writes these settings with the camel-case keys the web side reads.
        /// </summary>
        public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });
    }
}
