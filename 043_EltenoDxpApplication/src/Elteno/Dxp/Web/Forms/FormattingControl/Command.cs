/*
 * Lists the commands of the formatting control, each setting one part of a value format.
 * StringEnumConverter serializes each command as its EnumMember string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.FormattingControl
{
    [TypeScriptDto("Data/FormattingControl", "Command")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum Command
    {
        [EnumMember(Value = "SetFormatterType")]
        SetFormatterType,

        [EnumMember(Value = "SetNegative")]
        SetNegative,

        [EnumMember(Value = "SetCurrency")]
        SetCurrency,

        /// <summary>
        /// ThousandsSeparator and UseSnf lack the Set prefix, and their wire strings keep exactly
        /// these names, so the JSON must use them as written.
        /// </summary>
        [EnumMember(Value = "ThousandsSeparator")]
        ThousandsSeparator,

        [EnumMember(Value = "UseSnf")]
        UseSnf,

        [EnumMember(Value = "SetSnf")]
        SetSnf,

        [EnumMember(Value = "SetDate")]
        SetDate,

        [EnumMember(Value = "SetCustom")]
        SetCustom,

        [EnumMember(Value = "SetBoolean")]
        SetBoolean,

        [EnumMember(Value = "SetTimeLevel")]
        SetTimeLevel,

        /// <summary>
        /// SetDecimal is the last member, with default integer value 10.
        /// </summary>
        [EnumMember(Value = "SetDecimal")]
        SetDecimal

    }
}
