/*
 * Two color-by operations, Remove and Add, exchanged in JSON as those EnumMember strings rather
 * than as 0 and 1.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
    [TypeScriptDto("Visuals/Configuration/Properties/Coloring/ColorByOperation", "ColorByOperation")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum ColorByOperation
    {
        [EnumMember(Value = "Remove")]
        Remove,
        [EnumMember(Value = "Add")]
        Add
    }
}
