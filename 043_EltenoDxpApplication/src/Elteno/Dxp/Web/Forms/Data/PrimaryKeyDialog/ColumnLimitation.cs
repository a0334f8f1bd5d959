/*
 * Gives three levels for which columns the primary key dialog offers, written as JSON strings by
 * StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.PrimaryKeyDialog
{
    [TypeScriptDto("Data/PrimaryKeyDialog", "ColumnLimitation")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum ColumnLimitation
    {
        /// <summary>
        /// Recommended is member 0, so an unset value of this enum means this level.
        /// </summary>
        [EnumMember(Value = "Recommended")]
        Recommended,

        [EnumMember(Value = "AppropriateDataTypes")]
        AppropriateDataTypes,

        [EnumMember(Value = "All")]
        All
    }
}
