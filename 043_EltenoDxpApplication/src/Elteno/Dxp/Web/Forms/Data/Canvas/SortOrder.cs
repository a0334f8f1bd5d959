/*
 * Sort direction for the data tables overview.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data.Canvas
{
    [TypeScriptDto("DataCanvas/DataTablesOverview", "SortOrder")]
    [JsonConverter(typeof (StringEnumConverter))]
    enum SortOrder
    {
        /// <summary>
        /// The wire text is lowercase "ascending" and "descending", unlike the member names. The
        /// numbers follow declaration order, 0 and 1.
        /// </summary>
        [EnumMember(Value = "ascending")] 
        Ascending,
        [EnumMember(Value = "descending")]
        Descending
    }
}
