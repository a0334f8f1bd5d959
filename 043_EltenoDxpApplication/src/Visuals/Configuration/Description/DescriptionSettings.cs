/*
 * Carries the description text and visibility between the model and the web side. Both are
 * nullable, so a partial update can leave either one untouched, and ToJson writes them under the
 * keys value and visible.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.Description {
    internal class DescriptionSettings : Elteno.Dxp.Internal.IJsonable {
        public string Value { get; set; }

        public bool? Visible { get; set; }

        public DescriptionSettings(string value = null, bool? visible = null) {
            Value = value;
            Visible = visible;
        }

        /// <summary>
        /// Writes these settings with the camel-case keys the web side reads.
        /// </summary>
        public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });
    }
}
