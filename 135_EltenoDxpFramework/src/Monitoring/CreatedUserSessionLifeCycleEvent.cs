/*
 * Marks the creation of a user session: it passes "Created" to the user-session base and wraps the
 * base text in its log line.
 */
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class CreatedUserSessionLifeCycleEvent : UserSessionLifeCycleEvent
    {
        public CreatedUserSessionLifeCycleEvent()
            : base("Created")
        { }

        internal override string Contents => "CreatedUserSessionLifeCycleEvent: (" + base.Contents + ").";

    }
}
