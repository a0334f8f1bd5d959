/*
 * Whether the tag collection dialog creates or edits. It is sent as the string "Create" or "Edit",
 * and Create is the zero default.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application
{
    [TypeScriptDto("Application/TagPanel/TagCollectionDialog", "DialogMode")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum DialogMode
    {
        [EnumMember(Value = "Create")]
        Create = 0,
        [EnumMember(Value = "Edit")]
        Edit = 1
    }
}
