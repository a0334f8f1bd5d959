/*
 * Abstract user event that serializes the user name and session id. Its Contents formats both so
 * that derived events can wrap that text.
 */
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal abstract class UserLifeCycleEvent : LifeCycleEvent
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string UserSessionId { get; set; }

        internal override string Contents => $"{nameof(UserLifeCycleEvent)}: {nameof(UserName)} {UserName}, {nameof(UserSessionId)} {UserSessionId}";
    }
}
