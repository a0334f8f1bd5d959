using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
    /// <summary>
    /// Marked DataContract, so only the EnumMember strings are written.
    /// </summary>
    [DataContract]
    enum OpeningReason
    {
        /// <summary>
        /// Scheduled updates caused the opening.
        /// </summary>
        [EnumMember(Value = "ScheduledUpdates")]
        ScheduledUpdates = 0,
        /// <summary>
        /// The user opened the document.
        /// </summary>
        [EnumMember(Value = "OpeningByUser")]
        OpeningByUser
    }
}
