/*
 * Names the two header groups of the side navigation, data tables and data functions, each
 * serialized as its EnumMember string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.Canvas.SideNavigation
{
    [TypeScriptDto("DataCanvas/SideNavigation", "HeaderType")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum HeaderType
    {
        [EnumMember(Value = "DataTables")]
        DataTables,

        [EnumMember(Value = "DataFunctions")]
        DataFunctions
    }
}
