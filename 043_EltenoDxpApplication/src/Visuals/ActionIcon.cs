/*
 * Icon names for actions, written to JSON as strings through StringEnumConverter, which uses each
 * member's EnumMember value, such as "addWithCircle", instead of its number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// This needs to be kept in sync with the corresponding enum in Elteno.Dxp.Web 
    /// </summary>
    [TypeScriptDto("Actions/ActionIcons", "ActionIcon")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ActionIcon
    {
        /// <summary>
        /// Every EnumMember value here is the member name with a lowercase first letter; renaming a
        /// member but not its value leaves the JSON text unchanged, while changing a value changes
        /// what is written and read.
        /// </summary>
        [EnumMember(Value="actions")]
        Actions,
        [EnumMember(Value="addWithCircle")]
        AddWithCircle,
        [EnumMember(Value="save")]
        Save,
        /// <summary>
        /// DownloadIcon and ExportIcon keep the Icon suffix in their values as well.
        /// </summary>
        [EnumMember(Value="downloadIcon")]
        DownloadIcon,
        [EnumMember(Value="share")]
        Share,
        [EnumMember(Value="attentionGrey")]
        AttentionGrey,
        [EnumMember(Value="comment")]
        Comment,
        [EnumMember(Value="refresh")]
        Refresh,
        [EnumMember(Value="cloud")]
        Cloud,
        [EnumMember(Value="schedule")]
        Schedule,
        [EnumMember(Value="help")]
        Help,
        [EnumMember(Value="browse")]
        Browse,
        [EnumMember(Value="play")]
        Play,
        [EnumMember(Value="pause")]
        Pause,
        [EnumMember(Value="home")]
        Home,
        [EnumMember(Value="show")]
        Show,
        [EnumMember(Value="hide")]
        Hide,
        [EnumMember(Value="tags")]
        Tags,
        [EnumMember(Value="lock")]
        Lock,
        [EnumMember(Value="trash")]
        Trash,
        [EnumMember(Value="edit")]
        Edit,
        [EnumMember(Value="time")]
        Time,
        [EnumMember(Value="pinned")]
        Pinned,
        [EnumMember(Value="favorite")]
        Favorite,
        [EnumMember(Value="notification")]
        Notification,
        [EnumMember(Value="close")]
        Close,
        [EnumMember(Value="check")]
        Check,
        [EnumMember(Value="email")]
        Email,
        [EnumMember(Value="externalLink")]
        ExternalLink,
        [EnumMember(Value="flag")]
        Flag,
        [EnumMember(Value="heart")]
        Heart,
        [EnumMember(Value="thumbUp")]
        ThumbUp,
        [EnumMember(Value="thumbDown")]
        ThumbDown,
        [EnumMember(Value="unlock")]
        Unlock,
        /// <summary>
        /// A new member needs its own EnumMember value to follow the lowercase pattern; without one
        /// StringEnumConverter writes the member name as it is.
        /// </summary>
        [EnumMember(Value="exportIcon")]
        ExportIcon
    }
}
