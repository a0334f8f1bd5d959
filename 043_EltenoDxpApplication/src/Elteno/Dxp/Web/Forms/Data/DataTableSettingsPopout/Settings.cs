/*
 * Carries the data-table settings popout state between server and browser client as JSON. It
 * bundles a view id, an anchor rectangle, two table flags and three nested settings objects;
 * ToJson writes the whole object graph under the JsonProperty names and FromJson rebuilds it.
 */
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
    /// A partial representation of the TypeScript Settings DTO.
    /// </summary>
    [TypeScriptDto("Data/DataTableSettingsPopout", "Settings")]
    internal class Settings : IJsonable
    {
        public Settings(Guid webViewId, Anchor anchor, Boolean isExternalDataTable, Boolean isHiddenGeocodingTable, StoreDataSettings storeData, FilterSettings filters, MiscSettings misc)
        {
            this.WebViewId = webViewId;
            // References are stored as given, with no null check; a null child is written as JSON
            // null.
            this.Anchor = anchor;
            this.IsExternalDataTable = isExternalDataTable;
            this.IsHiddenGeocodingTable = isHiddenGeocodingTable;
            this.StoreData = storeData;
            this.Filters = filters;
            this.Misc = misc;
        }

        /// <summary>
        /// Json.NET writes the Guid as a quoted string.
        /// </summary>
        [JsonProperty("webViewId")]
        public Guid WebViewId { get; set; }

        [JsonProperty("anchor")]
        public Anchor Anchor { get; set; }

        [JsonProperty("isExternalDataTable")]
        public bool IsExternalDataTable { get; set; }

        [JsonProperty("isHiddenGeocodingTable")]
        public bool IsHiddenGeocodingTable { get; set; }

        [JsonProperty("storeData")]
        public StoreDataSettings StoreData { get; set; }

        [JsonProperty("filters")]
        public FilterSettings Filters { get; set; }

        [JsonProperty("misc")]
        public MiscSettings Misc { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// With no parameterless constructor, Json.NET fills this constructor by matching JSON
        /// names to parameter names; absent fields arrive as defaults such as Guid.Empty, false or
        /// null.
        /// </summary>
        public static Settings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<Settings>(json);
        }
    }

}
