/*
 * Lists the value types exchanged with the web client. The StringEnumConverter makes Json.NET
 * write and read each member as its EnumMember string rather than its number, so changing a Value
 * string changes the wire format.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Data
{
    [TypeScriptDto("Data/DataType", "DataType")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum DataType
    {
        /// <summary>
        /// Numbers are set explicitly from 0 to 11, so reordering the members keeps their integer
        /// values.
        /// </summary>
        [EnumMember(Value = "String")]
        String = 0,
        [EnumMember(Value = "Integer")]
        Integer = 1,
        [EnumMember(Value = "LongInteger")]
        LongInteger = 2,
        [EnumMember(Value = "Real")]
        Real = 3,
        [EnumMember(Value = "SingleReal")]
        SingleReal = 4,
        [EnumMember(Value = "Currency")]
        Currency = 5,
        [EnumMember(Value = "Boolean")]
        Boolean = 6,
        [EnumMember(Value = "Date")]
        Date = 7,
        [EnumMember(Value = "DateTime")]
        DateTime = 8,
        [EnumMember(Value = "Time")]
        Time = 9,
        [EnumMember(Value = "TimeSpan")]
        TimeSpan = 10,
        [EnumMember(Value = "Binary")]
        Binary = 11
    }
}
