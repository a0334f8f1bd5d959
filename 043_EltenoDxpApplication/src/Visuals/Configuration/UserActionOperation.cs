/*
 * Kinds of user action raised from a configurable property web view: card interaction, the sync
 * settings popout, or drag and drop. Each one crosses JSON as its EnumMember string rather than as
 * a number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/ConfigurablePropertyWebView", "UserActionOperation")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum UserActionOperation
    {
        [EnumMember(Value = "CardInteraction")]
        CardInteraction,
        [EnumMember(Value = "SyncSettingsPopout")]
        SyncSettingsPopout,
        [EnumMember(Value = "DragDrop")]
        DragDrop
    }
}
