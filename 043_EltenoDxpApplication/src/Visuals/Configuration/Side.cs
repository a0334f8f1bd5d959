/*
 * Marks the start or end side under the StreamingData path; JSON uses "Start" and "End", and Start
 * is the zero default.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/StreamingData", "Side")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    internal enum Side
    {
        [EnumMember(Value = "Start")]
        Start,
        [EnumMember(Value = "End")]
        End
    }
}
