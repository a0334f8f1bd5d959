/*
 * User-session event whose constructor passes the action "Removed". Its Contents puts the base
 * text in parentheses after this class's name.
 */
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class RemovedUserSessionLifeCycleEvent : UserSessionLifeCycleEvent
    {
        public RemovedUserSessionLifeCycleEvent()
            : base("Removed")
        {
        }

        internal override string Contents
        {
            get
            {
                return $"{nameof(RemovedUserSessionLifeCycleEvent)}: ({base.Contents}).";
            }
        }
    }
}
