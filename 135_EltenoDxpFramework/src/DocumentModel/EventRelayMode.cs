using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Determines whether internal event registered with <see cref="PropertyName"/> shall be
    /// relayed to all views, or if views act in disconnected view specific mode.
    /// </summary>
    /// <since>7.5.0</since>
    [ApiVersion("7.5.0")]
    public enum EventRelayMode
    {
        /// <summary>
        /// Views do not propagate events between views. Instead each view may have
        /// a local event listener, that will be executed if this view became active.
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        DoNotPropagateViewEvents,

        /// <summary>
        /// Events are propagated between views by the system. If a node has event listeners but
        /// relay mode is <see cref="PropagateEventsInAffectedViews"/>, each view will have its
        /// own event listener instance. This instance is called each time a mutated version of a
        /// node will be replaced by its non/not-mutated version. This happens when views get
        /// activated/deactivated (e.g. from background to foreground).
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        PropagateEventsInAffectedViews,

        /// <summary>
        /// The relayed change is raised at once on the node itself and, as with
        /// <see cref="DoNotPropagateViewEvents"/>, not again in the affected views.
        /// </summary>
        Immediate
    }
}
