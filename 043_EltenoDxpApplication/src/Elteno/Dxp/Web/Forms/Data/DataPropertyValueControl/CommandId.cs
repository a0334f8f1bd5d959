/*
 * Lists the three command ids of the data property value control, exchanged as JSON strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.DataPropertyValueControl
{
    [TypeScriptDto("DataCanvas/DataPropertyValueControl", "CommandId")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum CommandId
    {
        /// <summary>
        /// Initialize is member 0, so it is the enum's default when no value is assigned.
        /// </summary>
        [EnumMember(Value = "Initialize")]
        Initialize,

        [EnumMember(Value = "CheckBoxChanged")]
        CheckBoxChanged,

        [EnumMember(Value = "ValueChanged")]
        ValueChanged
    }
}
