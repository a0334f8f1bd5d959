/*
 * Names the six buttons of the simple select-columns control, sent as their EnumMember strings:
 * adding or removing one column or all of them, and moving an entry up or down.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl
{
    [TypeScriptDto("Data/SimpleSelectColumnsControl", "ButtonName")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum ButtonName
    {
        [EnumMember(Value = "Add")]
        Add,

        [EnumMember(Value = "AddAll")]
        AddAll,

        [EnumMember(Value = "Remove")]
        Remove,

        [EnumMember(Value = "RemoveAll")]
        RemoveAll,

        /// <summary>
        /// Reordering members changes only their integer values, not these JSON strings.
        /// </summary>
        [EnumMember(Value = "MoveUp")]
        MoveUp,

        [EnumMember(Value = "MoveDown")]
        MoveDown
    }
}
