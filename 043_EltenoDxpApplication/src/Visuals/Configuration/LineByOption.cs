/*
 * Chooses between straight lines and step lines for a line, exchanged in JSON as "StraightLines"
 * or "StepLines" rather than as 0 or 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/LineStepByStep", "LineByOption")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum LineByOption
    {
        [EnumMember(Value = "StraightLines")]
        StraightLines,
        [EnumMember(Value = "StepLines")]
        StepLines
    }
}
