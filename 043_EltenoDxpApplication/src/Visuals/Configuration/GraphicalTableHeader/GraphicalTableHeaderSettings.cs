/*
 * Holds the single header visibility choice sent to and from the web side. It is set once in the
 * constructor, a null value makes Set change nothing, and ToJson writes it under the key
 * visibility.
 */
using Elteno.Dxp.Application.Visuals.Miniatures;

namespace Elteno.Dxp.Application.Visuals.Configuration.GraphicalTableHeader {
    internal class GraphicalTableHeaderSettings : Elteno.Dxp.Internal.IJsonable {
        public ColumnHeaderVisibility? Visibility { get; }

        public GraphicalTableHeaderSettings(ColumnHeaderVisibility? visibility) { 
            Visibility = visibility;
        }

        /// <summary>
        /// Writes these settings with the camel-case keys the web side reads.
        /// </summary>
        public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });
    }
}
