/*
 * Describes actions-flyout entries for JSON exchange. Each Service holds a name, an icon and a
 * node Guid, and Services wraps them in an array under "items". Serializing a Services therefore
 * nests each Service's three keys inside that array.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Newtonsoft.Json;

namespace Elteno.Dxp.Web.Actions {
    [TypeScriptDto("Application/ActionsFlyout", "Service")]
    internal class Service : IJsonable {

        public Service(string name, ActionIcon icon, Guid nodeId) {
            Name = name;
            Icon = icon;
            NodeId = nodeId;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("icon")]
        public ActionIcon Icon { get; set; }

        /// <summary>
        /// Newtonsoft writes a Guid as its hyphenated string; a missing key reads back as
        /// Guid.Empty.
        /// </summary>
        [JsonProperty("nodeId")]
        public Guid NodeId { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static Service FromJson(string json) {
            return JsonConvert.DeserializeObject<Service>(json);
        }

    }
    [TypeScriptDto("Application/ActionsFlyout", "Services")]
    internal class Services : IJsonable {

        /// <summary>
        /// The array is stored as passed in, so a null array serializes as "items": null.
        /// </summary>
        public Services(Service[] items) {
            Items = items;
        }

        [JsonProperty("items")]
        public Service[] Items { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static Services FromJson(string json) {
            return JsonConvert.DeserializeObject<Services>(json);
        }

    }
}
