/*
 * Whether sparklines share one scale across all of them or get a scale for each tile; exchanged in
 * JSON as "AllSparklines" or "EachTile".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Sparkline", "ScaleOption")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ScaleOption
    {
        [EnumMember(Value = "AllSparklines")]
        AllSparklines,
        [EnumMember(Value = "EachTile")]
        EachTile
    }
}
