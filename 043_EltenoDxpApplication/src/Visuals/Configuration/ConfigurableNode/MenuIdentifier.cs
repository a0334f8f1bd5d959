/*
 * Identifies the entries of a configurable node's menu: rename, duplicate, delete, show or hide,
 * set as interactive, and maximize. StringEnumConverter writes the EnumMember strings, so the JSON
 * names stay the same even if a member is renamed.
 */
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    [TypeScriptDto("Visuals/Configuration/Components/ConfigurableNodesList", "MenuIdentifier")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum MenuIdentifier
    {
        [EnumMember(Value = "Rename")]
        Rename,
        [EnumMember(Value = "Duplicate")]
        Duplicate,
        [EnumMember(Value = "Delete")]
        Delete,
        [EnumMember(Value = "ShowHide")]
        ShowHide,
        [EnumMember(Value = "SetAsInteractive")]
        SetAsInteractive,
        [EnumMember(Value = "Maximize")]
        Maximize
    }
}
