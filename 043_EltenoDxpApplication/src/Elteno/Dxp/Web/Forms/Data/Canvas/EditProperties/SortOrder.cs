/*
 * Gives the two sort directions used in the edit-properties exchange, serialized as JSON strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.Canvas.EditProperties
{
    [TypeScriptDto("DataCanvas/EditProperties", "SortOrder")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum SortOrder
    {
        /// <summary>
        /// These wire values are lower case, unlike the PascalCase command strings.
        /// </summary>
        [EnumMember(Value = "ascending")]
        Ascending,

        [EnumMember(Value = "descending")]
        Descending
    }
}
