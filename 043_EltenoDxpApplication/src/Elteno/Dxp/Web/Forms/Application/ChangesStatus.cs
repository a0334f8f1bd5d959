/*
 * Kinds of change to a tag collection: Added, Deleted or Renamed. Json.NET serializes each by its
 * EnumMember string, with explicit numbers 0 to 2.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application
{
    [TypeScriptDto("Application/TagPanel/TagCollectionDialog", "ChangesStatus")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum ChangesStatus
    {
        [EnumMember(Value = "Added")]
        Added = 0,
        [EnumMember(Value = "Deleted")]
        Deleted = 1,
        [EnumMember(Value = "Renamed")]
        Renamed = 2
    }
}
