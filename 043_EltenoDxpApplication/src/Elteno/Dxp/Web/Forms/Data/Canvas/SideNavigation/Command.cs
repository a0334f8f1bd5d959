/*
 * Lists the commands of the data canvas side navigation, carried as their EnumMember strings by
 * StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.Canvas.SideNavigation
{
    [TypeScriptDto("DataCanvas/SideNavigation", "Command")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum Command
    {
        [EnumMember(Value = "SelectDataTable")]
        SelectDataTable,

        [EnumMember(Value = "SelectDataFunction")]
        SelectDataFunction,

        [EnumMember(Value = "HeaderSelected")]
        HeaderSelected,

        [EnumMember(Value = "HeaderExpanded")]
        HeaderExpanded,

        [EnumMember(Value = "HeaderCollapsed")]
        HeaderCollapsed,

        /// <summary>
        /// Search is last, with default integer value 5. That number only matters if the JSON
        /// carries numbers instead of names.
        /// </summary>
        [EnumMember(Value = "Search")]
        Search
    }
}
