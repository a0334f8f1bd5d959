/*
 * Lists the primary key dialog commands: closing with Ok or Cancel, and reacting to the
 * exclude-columns checkbox and the limitation dropdown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.PrimaryKeyDialog
{
    [TypeScriptDto("Data/PrimaryKeyDialog", "Command")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum Command
    {
        [EnumMember(Value = "Ok")]
        Ok,

        [EnumMember(Value = "Cancel")]
        Cancel,

        [EnumMember(Value = "ExcludeColumnsCheckboxChanged")]
        ExcludeColumnsCheckboxChanged,

        /// <summary>
        /// Members are numbered 0 to 3 in order, but the JSON carries their names.
        /// </summary>
        [EnumMember(Value = "LimitationDropdownChanged")]
        LimitationDropdownChanged
    }
}
