/*
 * Command names for the favorite-content browser. StringEnumConverter sends each as its EnumMember
 * string, so GetFavorites travels as "GetFavorites" and not as 0.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web
{
    [TypeScriptDto("Application/ContentBrowser/FavoriteContent", "CommandId")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum FavoriteContentCommandId
    {
        [EnumMember(Value = "GetFavorites")]
        GetFavorites = 0,
        [EnumMember(Value = "UpdateFavorites")]
        UpdateFavorites = 1,
        [EnumMember(Value = "OpenFromLibrary")]
        OpenFromLibrary = 2,
    }
}
