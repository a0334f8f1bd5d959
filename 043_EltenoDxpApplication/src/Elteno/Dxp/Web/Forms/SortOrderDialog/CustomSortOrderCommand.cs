/*
 * Names the commands of the custom sort order control: moving an entry one step, to either end or
 * to a chosen place, reversing or resetting the order, and reading the values or their count.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.SortOrderDialog
{
    [TypeScriptDto("Data/CustomSortOrderControl", "CustomSortOrderCommand")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum CustomSortOrderCommand
    {
        [EnumMember(Value ="MoveUp")]
        MoveUp,
        [EnumMember(Value = "MoveDown")]
        MoveDown,
        [EnumMember(Value = "MoveFirst")]
        MoveFirst,
        [EnumMember(Value = "MoveLast")]
        MoveLast,
        [EnumMember(Value = "MoveTo")]
        MoveTo,
        [EnumMember(Value = "Reverse")]
        Reverse,
        [EnumMember(Value = "Reset")]
        Reset,
        /// <summary>
        /// GetValues and GetValuesCount are the last two members, with default integer values 7 and
        /// 8.
        /// </summary>
        [EnumMember(Value = "GetValues")]
        GetValues,
        [EnumMember(Value = "GetValuesCount")]
        GetValuesCount
    }}
