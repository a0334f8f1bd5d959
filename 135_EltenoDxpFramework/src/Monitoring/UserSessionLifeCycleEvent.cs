/*
 * Abstract user event holding an action string that derived constructors supply, such as
 * "Removed". Contents appends the action after the wrapped base text.
 */
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal abstract class UserSessionLifeCycleEvent : UserLifeCycleEvent
    {
        protected UserSessionLifeCycleEvent(string action)
        {
            Action = action;
        }

        [DataMember]
        public string Action { get; private set; }

        internal override string Contents => $"{nameof(UserSessionLifeCycleEvent)}: ({base.Contents}) {nameof(Action)} {Action}.";
    }
}
